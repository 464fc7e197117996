/*
 * Base class for the descriptors that expose XML element attributes as properties of grid rows.
 * Each descriptor reads and writes the attribute named by FieldName. Descriptors built from a
 * Field take their label and read-only state from it; those built from a Class keep the class for
 * object lookups. Set runs the field's before-change and after-change methods around the write.
 * GetObject resolves the business object behind an element from its "oid" and "cid" attributes.
 */
using System;
using System.ComponentModel;

namespace qualenix
{
	public abstract class QualenixPropertyDescriptor : PropertyDescriptor
	{
	    /// <summary>
	    /// The read-only flag is set only by the Item constructor when the sender is a Field; other
	    /// descriptors stay writable unless they override SetValue.
	    /// </summary>
	    private readonly bool readOnly;

	    public Field Field;

	    public Class Class;

		public override Type ComponentType
	    {
	        get { return typeof(Object); }
	    }

	    public override bool IsReadOnly
	    {
	        get { return readOnly; }
	    }

		public override string DisplayName
		{
			get
			{
				if (this.Field == null) return base.DisplayName;
				return Field.Label;
			}
		}

		public string Label
		{
			get
			{
				if (this.Field == null)
					return Name;
				return Field.Label;
			}
		}

		/// <summary>
		/// FieldName is the attribute read by Get and written by Set; subclasses may set it
		/// separately from Name.
		/// </summary>
		public string FieldName = "";
		public QualenixPropertyDescriptor(string name) : base(name, null)
		{
			FieldName = name;
		}

		public QualenixPropertyDescriptor(Item sender) :this(sender.Name)
		{
			if (sender is Field)
			{
				Field = (Field)sender;
				// A field is read-only when its ReadOnly setting is exactly "True" or when its
				// access level is below RW.
				readOnly = Field.ReadOnly == "True" || Field.AccessLevel < AccessLevel.RW;
			}
			else if (sender is Class)
			{
				Class = (Class)sender;
			}
		}

		public override string ToString()
		{
			return Label;
		}

	    public override bool CanResetValue(object component)
	    {
	        return false;
	    }

	    public override bool ShouldSerializeValue(object component)
	    {
	        return false;
	    }

	    public override void ResetValue(object component)
	    {
		}

	    public override void SetValue(object component, object value)
	    {
	    }

	    protected void Set(object component, object value)
	    {
	    	// Order matters: the before hook runs first, then the attribute write, then the after
	    	// hook, so each hook sees the value from its own side of the change.
	    	if (Field != null && !string.IsNullOrEmpty(Field.BeforeChangeValue)){
	    		RunFieldEvent(component, Field.BeforeChangeValue);
	    	}
	        (component as xmlElement).SetAttribute(FieldName, value);
	    	if (Field != null && !string.IsNullOrEmpty(Field.AfterChangeValue)){
	    		RunFieldEvent(component, Field.AfterChangeValue);
	    	}
	    }
	    
	    /// <summary>
	    /// Hooks run as class methods that receive a DataField wrapping the field and the record's
	    /// object.
	    /// </summary>
	    void RunFieldEvent(object component, string method){
	    	Object obj = GetObject(component);
    		DataField df = new DataField(Field, obj);
    		Field.Class.RunMethod(null, df, method);
	    }

		protected string Get(object component)
		{
			// Null or null-valued elements give an empty string.
			var el = component as xmlElement;
			string result = string.Empty;
			if (el == null || el.IsNull)
				return result;
	        var val = el.GetAttributeNull(FieldName);
			return val;
		}

		/// <summary>
		/// When the element has no oid, the document root's oid and cid are used instead; if
		/// neither has an oid, null is returned.
		/// </summary>
		protected Object GetObject(object component)
		{
			xmlElement el = (xmlElement) component;
			string oid = el.GetAttribute("oid");
			if (string.IsNullOrEmpty(oid))
			{
				el = el.OwnerDocument.DocumentElement;
		        if (el == null)
					return null;
		        oid = el.GetAttribute("oid");
                if (string.IsNullOrEmpty(oid))
		            return null;
			}	
	        string cid = el.GetAttribute("cid");
            // The class comes from the descriptor, or else from the field; a cid matching that
            // class uses it directly, otherwise the domain lookup falls back to it.
            Class cls = this.Class ?? this.Field.Class;
            if (cls == null)
                return null;
	        var class_ = cid== cls.Id ? cls : cls.Domain.GetClass(cid) ?? cls;
            return class_.GetObject(oid); 
		}
	}
}
