/*
 * Maps an XML record's "cid" attribute to the image index of its class. Records of the
 * descriptor's own class, and records whose class is unknown, get no icon. Class lookups are
 * cached per component hash, and image indexes are cached per class.
 */
using System;
using System.Collections.Generic;

namespace qualenix
{
	public class ClassIconFieldDescriptor : QualenixPropertyDescriptor
	{
		    public override Type PropertyType
		    {
		        get { return typeof(int); }
		    }
	
		Dictionary<Class, int> valMap = new Dictionary<Class, int>();
		Dictionary<int, Class> classMap = new Dictionary<int, Class>();
		public ClassIconFieldDescriptor(Class sender) : base("icon")
		{
			this.FieldName = "icon";
			this.Class = sender;
		}
		
	    public override void SetValue(object component, object value)
	    {
	    }
		
		public override object GetValue(object component)
		{
			Class tmp_cls;
			// A null lookup result is cached too, so an unknown cid is not looked up again for the
			// same component.
			int key = component.GetHashCode();
			if (!classMap.ContainsKey(key))
			{ 
				tmp_cls = this.Class.GetClass(((xmlElement)component).GetAttribute("cid"));
				if (!classMap.ContainsKey(key)) 
					classMap.Add(key, tmp_cls);
			}
			else
				tmp_cls = classMap[key];
			// Returning null for the descriptor's own class means only records of other, derived
			// classes show an icon.
			if (tmp_cls == null || tmp_cls == this.Class)
				return null;
			else{
				if (!valMap.ContainsKey(tmp_cls)){
					valMap.Add(tmp_cls, tmp_cls.ImageIndex);
				}
				return valMap[tmp_cls];
				}
		}
	}
}
