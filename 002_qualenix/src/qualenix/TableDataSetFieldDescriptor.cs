/*
 * Exposes a nested table DataSet for a row of a TableDataSet. The DataSet is found by the row's
 * position among siblings of the same name and the field's position among the details, and it is
 * reloaded when it comes back empty.
 */
using System;

namespace qualenix
{
	public class TableDataSetFieldDescriptor : QualenixPropertyDescriptor
	{
	    readonly TableDataSet parentDataSet;

	    public override Type PropertyType
	    {
	        get { return typeof (TableDataSet); }
	    }

	    public TableDataSetFieldDescriptor(TableDataSet ds, Field fld)
	        : base(fld.Name)
	    {
	        Field = fld;
	        parentDataSet = ds;
	    }

	    public override void SetValue(object component, object value)
	    {
	    }

	    public override object GetValue(object component)
	    {
	        // Counting starts at -1 and includes the node itself. Example: the third <row> sibling
	        // gives index 2.
	        int index = -1;
	        var node = component as xmlNode;
	        var name = node.Name;
	        while (node != null)
	        {
	            if (node.Name == name)
	                index++;
	            node = node.PreviousSibling;
	        }

	        DataSet result = (DataSet)parentDataSet.GetDetailList(index, parentDataSet.Details.IndexOf(Field));

	        // An empty DataSet is reloaded once on read, so details are filled lazily.
	        if (result != null && result.Count == 0)
	            result.DataReload();
	        return result;
	    }
	}
}
