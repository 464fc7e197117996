/*
 * Exposes a nested detail DataSet for each element of a parent DataSet. Instances are cached in
 * the parent's dictionary so that repeated reads return the same object.
 */
using System;

namespace qualenix
{
	public class DataSetFieldDescriptor : QualenixPropertyDescriptor
	{
	    readonly DataSet parentDataSet;

	    public override Type PropertyType
	    {
	        get { return typeof (DataSet); }
	    }

	    public DataSetFieldDescriptor(DataSet ds, Field fld)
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
	        var element = component as xmlElement;
	        DataSet returnValue;
	        // The key joins the field path and the element's absolute path, for example
	        // "Lines:/doc/row[2]", so each field and row pair gets its own DataSet.
	        string dict_key = Field.Path + ":" + element.AbsolutePath.Text;
	        if (!parentDataSet.detailsDataSetsDict.TryGetValue(dict_key, out returnValue))
	        {
	            returnValue = new DataSet(Field, element);
	            parentDataSet.detailsDataSetsDict.Add(dict_key, returnValue);
	        }
	        return returnValue;
	    }
	}
}
