/*
 * Parses an attribute as a DateTime for grid display and returns null when no date is stored.
 */
using System;

namespace qualenix
{
	public class DateFieldDescriptor : QualenixPropertyDescriptor
	{
    	public override Type PropertyType
	    {
	        get { return typeof(DateTime); }
	    }
    	
	    public DateFieldDescriptor(Item sender) : base(sender)
	    {
	    }
	
	    public DateFieldDescriptor(String Name) : base(Name)
	    {
	    }
	    
	    public override object GetValue(object component)
	    {
	    	DateTime dt;
	    	DateTime.TryParse(Get(component), out dt);
	    	// TryParse yields MinValue on failure, so empty or invalid text becomes null rather
	    	// than year 1.
	    	if (dt > DateTime.MinValue)
	    		return dt;
	        return null;
	    }
	}
}
