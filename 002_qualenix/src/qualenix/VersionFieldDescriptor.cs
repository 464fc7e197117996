/*
 * Shows a record's version number with ".0" appended, or "New!" while its "d" date is less than
 * two days old.
 */
using System;

namespace qualenix
{
	public class VersionFieldDescriptor : QualenixPropertyDescriptor
	{
	    public override Type PropertyType
	    {
	        get { return typeof(string); }
	    }
	
	    public VersionFieldDescriptor(Item sender) : base(sender)
	    {
	    }
	
	    public VersionFieldDescriptor(String Name) : base(Name)
	    {
	    }
	    
	    public override object GetValue(object component)
	    {
			var dt_val = ((xmlElement)component).GetAttribute("d");
			DateTime dt;
			DateTime.TryParse(dt_val, out dt);
			DateTime now = DateTime.Now;
			// An unparsable "d" leaves dt at MinValue, so the difference is huge and the record is
			// never "New!".
			if ((now-dt).Days < 2)
				return "New!";
	    	int val;
	    	int.TryParse(Get(component), out val);
	    	// Example: "3" gives "3.0"; empty or non-numeric text parses to 0 and shows nothing.
	    	if (val == 0)
	    		return null;
	        return val.ToString()+".0";
	    }
	}
}
