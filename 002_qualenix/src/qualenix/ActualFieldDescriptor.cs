/*
 * Reads a date attribute named after the descriptor from an XML element and shows the time elapsed
 * since then as text.
 */
using System;

namespace qualenix
{
	public class ActualFieldDescriptor : QualenixPropertyDescriptor
	{
    	public override Type PropertyType
	    {
	        get { return typeof(string); }
	    }
    	
	    public ActualFieldDescriptor(Item sender) : base(sender)
	    {
	    }
	
	    public ActualFieldDescriptor() : base("actual")
	    {
	    }
	    
	    public override object GetValue(object component)
	    {
			var dt_val = ((xmlElement)component).GetAttribute(Name);
			DateTime dt;
			DateTime.TryParse(dt_val, out dt);
			// A failed parse leaves dt at DateTime.MinValue, so a missing or unreadable date shows
			// "?".
			if (dt == DateTime.MinValue)
				return "?";
			return Utils.TimeSpanToString(DateTime.Now - dt);
	    }
	}
}
