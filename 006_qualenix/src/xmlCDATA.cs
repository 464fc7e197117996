using System;

namespace qualenix {
	/// <summary>
	/// Represents the content of a CDATA section.
	/// </summary>
	public sealed class xmlCDATA : xmlNode {
		/// <summary>
		/// Wraps a native CDATA node pointer; all behaviour comes from xmlNode.
		/// </summary>
		public xmlCDATA(IntPtr node, xmlDocument document) : base( node, document ) {
		}
	}
}
