/*
 * Supplies the key of a tree node's parent. It reads a parent attribute ("p" by default) and
 * otherwise derives the key from the enclosing element.
 */
using System;

namespace qualenix
{
	public class TreeParentDescriptor : StringFieldDescriptor
	{
	    public TreeParentDescriptor() : this("p")
		{
		}

        public TreeParentDescriptor(string parent_name) : base(parent_name)
        {
        }

	    public override object GetValue(object component)
	    {

	        string result = Get(component);
			if (string.IsNullOrEmpty(result))
			{
				var el = component as xmlElement;
				var parent_element = el.ParentNode as xmlElement;
				// Only a parent element with the same name counts as a tree parent. Example: <row>
				// inside <row> gives the outer row's oid or ID, while <row> inside <rows> gives an
				// empty string, which makes it a root.
				if (parent_element != null && parent_element.Name == el.Name)
				{
					result = parent_element.GetAttribute("oid");
					if (string.IsNullOrEmpty(result))
						result = parent_element.ID.ToString();
				}
				else
				{
					result = string.Empty;
				}
			}
			return result;
	    }

	    public override void SetValue(object component, object value)
	    {
	    }
	}
}
