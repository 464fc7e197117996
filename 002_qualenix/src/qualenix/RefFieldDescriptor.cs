/*
 * Gives each record the id of its parent element, matching the ids from IndexFieldDescriptor, so
 * rows can be arranged as a tree.
 */
using System;

namespace qualenix
{
	public class RefFieldDescriptor : QualenixPropertyDescriptor
	{
	    public override Type PropertyType
	    {
	        get { return typeof(int); }
	    }
	
	    public RefFieldDescriptor() : base("rid")
	    {
	    }
	
	    public override void SetValue(object component, object value)
	    {
	    }
	    
	    public override object GetValue(object component)
	    {
	    	var el = component as xmlElement;
			// A non-element or a root-level element gets 0 as its parent id.
			if (el == null || el.ParentNode == null)
				return 0;
	    	return el.ParentNode.GetHashCode();
	    }
	}
}
