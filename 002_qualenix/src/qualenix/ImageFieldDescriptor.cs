/*
 * Loads an image file referenced by an attribute value and returns its bytes. The file is resolved
 * through the record's object via GetObject and LoadFile; a 64-pixel variant is preferred, with
 * the plain file as fallback. Bytes are cached per component hash together with the owning
 * component and value, so the cache is reused only while both are unchanged. Any exception yields
 * null.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace qualenix
{
	public class ImageFieldDescriptor : QualenixPropertyDescriptor
	{
		public override System.Type PropertyType 
		{ 
			get { return typeof(System.Drawing.Image); } 
		}
		
		readonly Dictionary<int, byte[]> map = new Dictionary<int, byte[]>();
		readonly Dictionary<int, KeyValuePair<object, string>> owners = new Dictionary<int, KeyValuePair<object, string>>();
		
		public ImageFieldDescriptor(Class cls, string name)
			: base(name)
		{
			Class = cls;
		}
	
	    public override object GetValue(object component)
	    {
	    	byte[] result = null;
	    	try
	    	{
	    	int key = component.GetHashCode();
	    	string val = Get(component);
	    	if (string.IsNullOrEmpty(val))
	    		return result;
	    	KeyValuePair<object, string> owner;
	    	// A cache hit needs the same component instance and the same attribute value, so a
	    	// changed filename forces a reload even when hash codes collide.
	    	if (owners.TryGetValue(key, out owner) && ReferenceEquals(owner.Key, component) && owner.Value == val && map.TryGetValue(key, out result))
	    			return result;
	    	result = null;
	    		
	    		string path = string.Empty;
			Object o = GetObject(component);
			if (o != null){
				string after_point = ".bmp";
				string name = val;
                // This splits off the extension at the first dot. Example: "logo.png" gives name
                // "logo" and extension ".png", tried as "logo\64.png" and then "logo.png"; a value
                // without a dot gets ".bmp".
                if (val.IndexOf('.') > -1){
                    after_point = val.Substring(val.IndexOf('.'));
                    name = val.Substring(0, val.IndexOf('.'));
                }
				path = o.LoadFile(name + "\\64" + after_point);
				if (string.IsNullOrEmpty(path))
					path = o.LoadFile(name + after_point);	
			}
			if (!string.IsNullOrEmpty(path))
	    		using (FileStream fs = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)){
	    			// The file length is found by seeking to the end, and the stream is rewound
	    			// before the bytes are read.
	    			int len = (int)fs.Seek(0, SeekOrigin.End);
	    			fs.Seek(0, SeekOrigin.Begin);
	    			result = new byte[len];
	    			fs.Read(result, 0, len);
	    			fs.Close();
				}
				// When no path was found the result is null, and that null is cached too until the
				// value or the component changes.
				map.Remove(key);
				map.Add(key, result);
				owners[key] = new KeyValuePair<object, string>(component, val);
			}
	    	catch
	    	{
	    		return null;
	    	}
	    	return result;
	    }
	}
}
