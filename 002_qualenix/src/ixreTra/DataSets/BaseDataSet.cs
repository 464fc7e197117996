/*
 * A bindable list of xmlElement items whose ITypedList members report an empty property set and an
 * empty list name. Dispose does nothing.
 */
using System;
using System.ComponentModel;

namespace ixreTra.DataSets
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class BaseDataSet : BindingList<qualenix.xmlElement>, ITypedList, IDisposable
    {
        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        #region ITypedList Members

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // With no descriptors, data binding finds no columns for the items.
            return new PropertyDescriptorCollection(null);
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        #endregion
    }
}
