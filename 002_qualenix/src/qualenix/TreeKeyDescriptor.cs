/*
 * Supplies a tree node key from "oid", falling back to the element's ID when "oid" is empty.
 */
using System;

namespace qualenix
{
	public class TreeKeyDescriptor : StringFieldDescriptor
	{
		public TreeKeyDescriptor() : base("oid")
		{
		}

	    public override object GetValue(object component)
	    {
	        string result = Get(component);
			// Elements without an oid still get a unique key, which TreeParentDescriptor matches
			// when it uses the same fallback.
			if (string.IsNullOrEmpty(result))
				result = ((xmlElement)component).ID.ToString();

			return result;
	    }

	    public override void SetValue(object component, object value)
	    {
	    }
	}
}
