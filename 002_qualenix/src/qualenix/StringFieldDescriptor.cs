/*
 * Exposes an attribute as a string and can translate stored codes into display text. A field's
 * ValueList is evaluated once in the constructor as an XQuery expression, whose result is split
 * into code and text pairs. GetValue maps through that table, and SetValue writes the raw string
 * back.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace qualenix
{
	public class StringFieldDescriptor : QualenixPropertyDescriptor
	{
	    public override Type PropertyType
	    {
	        get { return typeof(string); }
	    }

		readonly Dictionary<string, string> value_list_map;

		readonly string format;
	    
	    public StringFieldDescriptor(Item sender) : base(sender)
		{
	    	if (Field != null){
	    		if (!string.IsNullOrEmpty(Field.Format))
	    			format = Field.Format;
	    		if (!string.IsNullOrEmpty(Field.ValueList))
				{
	    			using(var doc = new xmlDocument())
	    			{
		    			// The list expression is wrapped in string-join with '|', so the whole
		    			// list comes back as one string for splitting.
		    			string xquery = "string-join((" + Field.ValueList + "),'|')";
		    			string result_text = doc.XQuery(xquery);
		    			if (!string.IsNullOrEmpty(result_text))
		    			{
	    					value_list_map = new Dictionary<string, string>();
		    				string[] lines = result_text.Split(new[]{'|'});
	 	   					foreach (string line in lines){
								string key;
								string val;
								// Each entry is split at its first '='. Example: "1=Yes" maps "1"
								// to "Yes", while "No" maps "No" to itself.
								int index = line.IndexOf('=');
								if (index >= 0){
									key = line.Substring(0, index);
									val = line.Substring(index + 1);
		    					}
								else{
	    							key = line;
	    							val = line;
	    						}
	    						// When a code appears twice, the first entry wins.
	    						if (!value_list_map.ContainsKey(key))
									value_list_map.Add(key, val);
								
		    				}
	    				}
	    			}
	    		}		
	    	}
		}
		
		
		public StringFieldDescriptor(string name)
			: base(name)
		{
		}

	    public override object GetValue(object component)
	    {
	    	string result = Get(component);
			if (result == null)
				result = string.Empty;
			string val;
			// Stored values that are missing from the list are shown unchanged.
			if (value_list_map != null && value_list_map.TryGetValue(result, out val))
	    	{
	    		return val;
	    	}
			return result;
		}

	    public override void SetValue(object component, object value)
	    {
	    	string str_val = value != null ? value.ToString() : string.Empty;
	        Set(component, str_val);
	    }
	}
}
