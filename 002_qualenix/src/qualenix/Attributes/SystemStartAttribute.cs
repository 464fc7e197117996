/*
 * Attribute holding one bool, set by its constructor and read back as SystemStart.
 */
namespace qualenix.Attributes
{
	public class SystemStartAttribute : System.Attribute
	{
		readonly bool _systemStart;
		public bool SystemStart { get { return _systemStart; } }

		public SystemStartAttribute(bool value) { _systemStart = value; }
	}
}
