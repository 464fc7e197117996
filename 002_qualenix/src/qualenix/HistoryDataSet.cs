/*
 * Resolves the field list of a history data set lazily and caches it in the inherited fields slot.
 * Fields come from the first source that applies. With a data root, that is a single table field,
 * else the XML metadata root, else the data root's attributes. Without a data root, the run
 * context supplies them (data field, field, or object), and the class is the last fallback.
 */
using System;

namespace qualenix
{
    public class HistoryDataSet : DataSet
    {
        public override ItemList Fields
        {
            get
            {
                // Nothing is rebuilt once fields is non-null. Assigning through the setter
                // replaces or clears the cached list.
                if (fields == null)
                {
                    if (DataRoot != null)
                    {
                        if (TabDataField != null)
                        {
                            // A table data field stands alone as the only column.
                            fields = new ItemList();
                            fields.Add(TabDataField);
                        }
                        else
                        {
                            xmlElement e = Root;
                            if (e != null && IsDataSetElement(e))
                            {
                                fields = GetFieldsFromMetaData(e, Class);
                                useXmlFields = true;
                            }
                            else
                            {
                                fields = GetFieldsFromAttributes(DataRoot, Class);
                                useXmlFields = true;
                            }
                        }
                    }
                    else
                        if (RunContext is DataField)
                    {
                        DataField df = RunContext as DataField;
                        fields = df.Fields;
                        // A table data field that has no sub-fields is used as its own single
                        // field.
                        if (fields.Count == 0)
                            if (df.Table)
                                fields.Add(df);
                    }
                    else if (RunContext is Field)
                        fields = (RunContext as Field).Fields;
                    else if (RunContext is Object)
                        fields = (RunContext as Object).DataFields;
                    else if (Class != null)
                        fields = Class.Fields;
                }
                return fields;
            }

            set
            {
                fields = value;
            }
        }

        public HistoryDataSet(xmlElement root)
            : base(root)
        {
        }
    }
}
