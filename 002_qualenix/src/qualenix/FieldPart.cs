/*
 * Holds a reference to a single Field.
 */
namespace qualenix
{
	public class FieldPart
	{
		public Field Field;

		public FieldPart()
		{
		}

		public FieldPart(Field fld) : this()
		{
			this.Field = fld;
		}
	}
}
