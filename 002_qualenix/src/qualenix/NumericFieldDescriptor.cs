/*
 * Exposes a numeric attribute as a decimal, accepting a comma or a dot as the decimal separator,
 * and writes values back with dots.
 */
using System;
using System.Globalization;

namespace qualenix
{
	public class NumericFieldDescriptor : QualenixPropertyDescriptor
	{
		public override Type PropertyType
		{
			get { return typeof (decimal); }
		}
		
		public NumericFieldDescriptor(Item sender) : base(sender)
		{
		}

	    public NumericFieldDescriptor(string name) : base(name)
	    {
	    }

	    public override object GetValue(object component)
	    {
	        try
	        {
                string field_value = Get(component);
	            if (field_value == null) return null;
	            // Commas become dots before an invariant parse. Example: "12,5" becomes "12.5",
	            // which parses to 12.5m.
	            field_value = field_value.Replace(',', '.');
	            decimal result;
	            if (!decimal.TryParse(field_value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out result))
	                return null;
	            return result;
	        }
	        catch
	        {
	            return null;
	        }
	    }

	    public override void SetValue(object component, object value)
	    {
	    	// A null value is stored as an empty string; a comma produced by ToString on a decimal
	    	// is normalised to a dot.
	    	string value_string = value != null? value.ToString().Replace(',','.') : string.Empty;
	        Set(component, value_string);
	    }
	}
}
