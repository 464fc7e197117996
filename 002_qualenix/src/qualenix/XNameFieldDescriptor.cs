/*
 * Shows a record's name from the "nm" attribute, falling back to a name that the class parses from
 * the element.
 */
using System;

namespace qualenix
{
	public class XNameFieldDescriptor : QualenixPropertyDescriptor
	{
	    public override Type PropertyType
	    {
	        get { return typeof(string); }
	    }
	
	
	    public XNameFieldDescriptor(Class sender) : base("nm")
	    {
	    	this.FieldName = "nm";
	    	this.Class = sender;
	    }
	    
	    public override void SetValue(object component, object value)
	    {
	    }
	    
		public override object GetValue(object component)
		{
			string nm = Get(component);
			// The class parser is used only when "nm" is empty; a non-element component then
			// yields null.
			if (string.IsNullOrEmpty(nm))
			{
				var el = component as xmlElement;
				if (el == null)
					return null;
				return this.Class.xNameParse(el);
			}
			return nm;
		}
	}
}
