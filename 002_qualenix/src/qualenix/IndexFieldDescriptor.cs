/*
 * Gives each record an integer id equal to its hash code, which RefFieldDescriptor uses to link
 * children to parents.
 */
using System;

namespace qualenix
{
	public class IndexFieldDescriptor : QualenixPropertyDescriptor
	{
	    public override Type PropertyType
	    {
	        get { return typeof(int); }
	    }

	    public IndexFieldDescriptor() : base("id")
	    {
	    }

	    public override void SetValue(object component, object value)
	    {
	    }
	    
	    public override object GetValue(object component)
	    {
	        // A null component gets id 0, the same value RefFieldDescriptor returns for a record
	        // without a parent.
	        return component == null ? 0 : component.GetHashCode();
	    }
	}
}
