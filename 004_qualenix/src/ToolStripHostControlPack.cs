/*
 * Hosts a control in a tool strip; ToString returns the item's Name.
 */
namespace qualenix {
	using System.Windows.Forms;

	public class ToolStripHostControlPack : System.Windows.Forms.ToolStripControlHost
 	{
		public ToolStripHostControlPack(System.Windows.Forms.Control c) : base(c) 
		{

		}
		public override string ToString()
		{
			return this.Name;
		}
	}

}
