using System;

namespace qualenix
{
	/// <summary>
	/// A text node.
	/// </summary>
	public sealed class xmlText:xmlNode
	{
		/// <summary>
		/// Creates the text node for the native node of the document.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="document"></param>	
		public xmlText(IntPtr node, xmlDocument document):base(node, document)
		{
		}
	}
}
