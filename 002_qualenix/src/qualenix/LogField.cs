/*
 * Defines a field type whose UseBase flag and ReadOnly setting are stored as attributes of its
 * definition element.
 */
using qualenix;
namespace qualenix
{
	public sealed class LogField : Field
	{
		[System.ComponentModel.Category("Main")]
		[System.ComponentModel.DisplayName("Использовать основание")]
		[System.ComponentModel.DefaultValue(false)]
		public override bool UseBase { get { return GetBoolAttrValue("UseBase"); } set { SetAttrValue("UseBase", value); } }
		
		/// <summary>
		/// ReadOnly is a string, not a bool; QualenixPropertyDescriptor checks it against "True".
		/// </summary>
		public override string ReadOnly { 
			get  { 
				return GetAttrValue("ReadOnly"); 
			}
			set  { 
				SetAttrValue("ReadOnly", value); 
			} }
		
		
		public LogField() { }
		
		public LogField(Field field) : base(field) {	}
		
		public LogField(xmlElement el, Item own) : base(el, own) { }
	}
}
