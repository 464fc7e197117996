using System;

namespace qualenix
{
	/// <summary>Handler of a node event.</summary>
	public delegate void NodeEvent(xmlNode node);

	/// <summary>
	/// Arguments of a document reading event.
	/// </summary>
	public class DocumentReadingEventArgs : EventArgs {
		private xmlDocument doc;

		/// <summary>
		/// The document being read.
		/// </summary>
		public xmlDocument Document {
			get { return doc; }
		}

		/// <summary>
		/// Creates the arguments for the document.
		/// </summary>
		/// <param name="doc"></param>
		public DocumentReadingEventArgs(xmlDocument doc) {
			// The document is stored as given and may be null.
			this.doc = doc;
		}
	}
	
	/// <summary>
	/// Arguments of a node reading event.
	/// </summary>
	public class NodeReadingEventArgs : EventArgs {
		private xmlNode node;
		/// <summary>
		/// The value is stored as given; this type places no range check on it.
		/// </summary>
		private int level;
		
		/// <summary>
		/// The node being read.
		/// </summary>
		public xmlNode Node {
			get { return node; }
		}
		
		/// <summary>
		/// The level of the node.
		/// </summary>
		public int Level {
			get { return level; }
		}
		
		/// <summary>
		/// Creates the arguments for the node at the level.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="level"></param>
		public NodeReadingEventArgs(xmlNode node, int level) {
			this.node = node;
			this.level = level;
		}
	}
}
