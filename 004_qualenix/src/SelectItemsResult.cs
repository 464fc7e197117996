/*
 * Pairs an ItemList with a text string in two public fields.
 */
using System.Windows.Forms;

namespace qualenix
{
	public class SelectItemsResult { public ItemList list; public string text; }
}
