/*
 * Resolves the class that an XML record belongs to and presents it as a label relative to a
 * context item. GetValue looks up the nearest "bid" and "cid" attributes, finds the class in the
 * matching domain, and wraps it in a FullItem. FullItem compares, tests equality and hashes by
 * that label, so records can be sorted and grouped by it. Results are cached per component hash
 * code, and SetValue ignores writes.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections.Generic;

namespace qualenix
{
	public class ClassFieldDescriptor : QualenixPropertyDescriptor
	{
		public override Type PropertyType
		{
			get { return typeof (Object); }
		}
		
		public override string DisplayName
		{
			get { return "Группа"; }
		}
		
		Item _item;
		internal Item Item
		{
			// The context is resolved lazily: an explicit value first, then the descriptor's
			// Class, then the connection's main host.
			get{ return _item ?? (_item = this.Class ?? (Item)ItemFactory.Connection.MainHost); }
			set{ _item = value; }
		}
		
		Dictionary<int, ClassFieldDescriptor.FullItem> classMap = new Dictionary<int, ClassFieldDescriptor.FullItem>();
		public ClassFieldDescriptor(string name) : base(name)
		{
		}
		
		public ClassFieldDescriptor(Class sender) : base("cls")
		{
			this.FieldName = "cls";	
			this.Class = sender;
		}
		
	    public override void SetValue(object component, object value)
	    {
	    	
	    }
		
		public override object GetValue(object component)
		{
			ClassFieldDescriptor.FullItem result;
			// The cache is keyed on the component's hash code, so later calls for the same element
			// skip the ancestor walk and the class lookup.
			int key = component.GetHashCode();
			if (!classMap.TryGetValue(key, out result))
			{
				if (Item == null)
					return null;
				var el = component as xmlElement;
				string bid = null, cid = null;
				// The walk goes up the parent chain, and the nearest ancestor that has each
				// attribute wins; bid and cid can come from different levels.
				for (xmlElement el2 = el; el2 != null; el2 = el2.ParentNode as xmlElement){
					if (string.IsNullOrEmpty(bid)) bid = el2.GetAttribute("bid");
					if (string.IsNullOrEmpty(cid)) cid = el2.GetAttribute("cid");
				}
				// An unknown or absent bid falls back to the context's base domain.
				var domain = !string.IsNullOrEmpty(bid) ? Item.Base.FindDomain(bid, true) : null;
				if (domain == null) domain = Item.Base;
				var class_ = domain.GetClass(cid);
				if (class_ == null)
					return null;
				result = new ClassFieldDescriptor.FullItem(class_, Item);
				classMap.Add(key, result);
			}
			return result;
		}
		
		public class FullItem : IComparable
		{
			public FullItem(Item item, Item context)
			{
				_item = item;
				_context = context;
			}
			
			Item _item;
			Item _context;
			
			/// <summary>
			/// The label drops the context's path levels from the item's full label. Example: item
			/// "A/B/C/D" with context "A/B/X": "A/B/X/" does not match, "A/B/" is removed to give
			/// "C/D", and the loop stops at "A" because it has no slash.
			/// </summary>
			public override string ToString()
			{
				if (_item == null)
					return string.Empty;
				if (_context == null)
					return _item.FullLabel;
				string result = _item.FullLabel;
				string con = _context.FullLabel;
				while (con.IndexOf('/') >= 0)
				{
					result = result.Replace(con + "/", string.Empty);
					con = con.Substring(0, con.LastIndexOf('/'));
				}
                // This trims a trailing slash that is left when the item lies on the context's own
                // path.
                if (result.EndsWith("/", StringComparison.Ordinal))
					result = result.Substring(0, result.Length - 1);
				return result;
			}

		    public int CompareTo(object obj)
			{
				// Ordering is by the displayed label, so the sort order matches what the user
				// sees.
				return ToString().CompareTo(obj.ToString());
			}
			
			public override bool Equals(object obj)
			{
				string this_str = ToString(), obj_str = obj.ToString();
				if (this_str == null) return obj_str == null;
				if (obj_str == null) return false;
				return this_str.Equals(obj_str);
			}
			
			public override int GetHashCode()
			{
				return ToString().GetHashCode();
			}
		}
	}
}
