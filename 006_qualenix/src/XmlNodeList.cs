using System;
using System.Collections;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace qualenix
{
	/// <summary>
	/// A list of xmlNodes.
	/// </summary>
	public sealed class xmlNodeList:List<xmlNode>, IDisposable
	{
		/// <summary>
		/// A shared empty list.
		/// </summary>
		public static xmlNodeList Empty = new xmlNodeList();

		/// <summary>
		/// Initializes a new empty instance of the xmlNodeList.
		/// </summary>
		public xmlNodeList(){}

		/// <summary>
		/// Initializes a new instance of the xmlNodeList
		/// with the content from the specified 
		/// ICollection.
		/// </summary>
		/// <param name="list"></param>
		public xmlNodeList(ICollection list) {
			// Every item must be an xmlNode; any other item type makes the cast throw an
			// InvalidCastException.
			foreach (xmlNode x in list) {
				this.Add(x);
			}
		}

		/// <summary>
		/// Initializes a new instance of the xmlNodeList from a native nodes list of the document.
		/// </summary>
		/// <param name="nodes_list"></param>
		/// <param name="doc"></param>
		public xmlNodeList(IntPtr nodes_list, xmlDocument doc) {
			// Any failure, a bad pointer included, is swallowed and leaves a partial or empty list
			// instead of throwing.
			try {
				// The native list is released when this block ends, even on error, so the pointer
				// must not be kept afterwards.
				using(xmlNodeListInternal lst = new xmlNodeListInternal(nodes_list))
					for (int i = lst.Length, j = 0; j < i; j++) {
						IntPtr item_ptr = lst.GetItemPtr(j);
						// Null slots and nodes the document cannot cast are skipped, so Count can
						// be below the native count.
						if (item_ptr != IntPtr.Zero) {
							xmlNode item = doc.CastNode(item_ptr);
							if (item != null) {
								this.Add(item);
							}
						}
					}
			} catch {}
		}

		/// <summary>
		/// Clears the list.
		/// </summary>
		public void Dispose() {
			this.Clear();
		}
		
		/// <summary>
		/// Removes all xmlNodes in this collection and the corresponding xmlNode in the document.
		/// </summary>
		public void RemoveAll() {
			// Erase acts on the document only; the nodes stay in this list afterwards.
			foreach(xmlNode node in this) {
				node.Erase();
			}
		}
		
		/// <summary>
		/// Adds the element unless an element with the same attribute values is already in the list.
		/// </summary>
		/// <param name="element"></param>
		public void AddUnique(xmlElement element) {
			if(element == null)
				return;
				
			// The key joins all attribute values with '|', so elements with the same values in the
			// same order compare equal whatever their names or attribute names.
			string s = element.XQuery(_s_attrs_string_xq_compiled);
			
			// This is a linear scan that re-runs the query on every entry, so adding n elements
			// costs O(n²) queries.
			foreach(xmlElement x in this) {
				if(((xmlElement)x).XQuery(_s_attrs_string_xq_compiled) == s)
					return;
			}
				
			this.Add(element);
		}
		
		private static readonly XQueryCompiled _s_attrs_string_xq_compiled = XQueryCompiled.CreateForXquery("string-join(@*,'|')");
		
		/// <summary>
		/// Adds each element of the list that is not already present.
		/// </summary>
		/// <param name="list"></param>
		public void AddUniqueRange(xmlNodeList list) {
			if(list == null)
				return;
			
			foreach(xmlElement x in list) {
				AddUnique(x);
			}
		}
		
		/// <summary>
		/// Removes the elements matching each element of the list.
		/// </summary>
		/// <param name="list"></param>
		public void RemoveExist(xmlNodeList list) {
			if(list == null)
				return;
			
			foreach(xmlElement x in list) {
				RemoveExist(x);
			}
		}
		
		/// <summary>
		/// Removes the elements with the same attribute values as the given element.
		/// </summary>
		/// <param name="element"></param>
		public void RemoveExist(xmlElement element) {
			if(element == null)
				return;
				
			string s = element.XQuery(_s_attrs_string_xq_compiled);
			
			// Matches are gathered first so the removals do not happen while this list is being
			// enumerated.
			Set<xmlElement> set = new Set<xmlElement>();
			
			foreach(xmlElement x in this) {
				if(x.XQuery(_s_attrs_string_xq_compiled) == s)
					set.Add(x);
			}
			
			foreach(xmlElement x in set) {
				// Remove acts on the element itself, not on this list, so the matched entries stay
				// in the collection.
				x.Remove();
			}
		}
		
		/// <summary>
		/// Returns an enumerator over the nodes.
		/// </summary>
		/// <returns></returns>
		public new IEnumerator<xmlNode> GetEnumerator() {
			// This hides List's enumerator only for callers typed as xmlNodeList; foreach on a
			// List or IEnumerable reference still uses List's own enumerator.
			return new NodeListEnumerator(this);
		}

		private sealed class xmlNodeListInternal: IDisposable {
			[System.Runtime.InteropServices.DllImport ("fastxmlparser.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
			private static extern void XMLNodesList_release(IntPtr nodes_list);
			
			[System.Runtime.InteropServices.DllImport ("fastxmlparser.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
			private static extern int XMLNodesList_count(IntPtr nodes_list);
			
			[System.Runtime.InteropServices.DllImport ("fastxmlparser.dll", ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
			private static extern IntPtr XMLNodesList_item(IntPtr nodes_list, int index);
			
			private volatile IntPtr _nodes_list;
			
			public bool IsNull {
				get {
					return _nodes_list.Equals(IntPtr.Zero);
				}
			}
			
			public int Length {
				get {
					if(!IsNull)
						return xmlNodeListInternal.XMLNodesList_count(this._nodes_list);
					return 0;
				}				
			}
			
			public xmlNodeListInternal(IntPtr nodes_list) {
				this._nodes_list = nodes_list;
			}
			
			~xmlNodeListInternal() {
				Dispose(false);
			}

			public void Dispose() {
				Dispose(true);
			}
			
			/// <summary>
			/// Zeroing the pointer after release makes a second Dispose or the finalizer a no-op,
			/// so the native list is never released twice.
			/// </summary>
			private void Dispose(bool is_disposing) {
				if(!IsNull) {
					try {
						xmlNodeListInternal.XMLNodesList_release(this._nodes_list);
					} catch { }
					
					this._nodes_list = IntPtr.Zero;
					
					if(is_disposing)
						GC.SuppressFinalize(this);
				}
			}
			
			public IntPtr GetItemPtr(int index) {
				if(!IsNull)
					return xmlNodeListInternal.XMLNodesList_item(this._nodes_list, index);
				return IntPtr.Zero;
			}
		}
	}

	/// <summary>
	/// Enumerator over an xmlNodeList.
	/// </summary>
	public sealed class NodeListEnumerator: IEnumerator<xmlNode> {
		private xmlNodeList xmlNodesList;
		private volatile int idx = -1;

		/// <summary>
		/// Creates an enumerator over the list.
		/// </summary>
		/// <param name="list"></param>
		public NodeListEnumerator(xmlNodeList list) {
			xmlNodesList = list;
		}

		/// <summary>
		/// The current node.
		/// </summary>
		public xmlNode Current {
			get { 
				// Reading Current before MoveNext, or after it has returned false, throws
				// ArgumentOutOfRangeException.
				return (xmlNode)xmlNodesList[idx]; 
			}
		}
		
		/// <summary>
		/// Releases the list.
		/// </summary>
		public void Dispose() {
			// After Dispose, MoveNext and Current throw NullReferenceException.
			this.xmlNodesList = null;
		}

		object IEnumerator.Current {
			get { 
				return (xmlNode)xmlNodesList[idx];
			}
		}

		/// <summary>
		/// Moves to the next node.
		/// </summary>
		/// <returns></returns>
		public bool MoveNext () {
			// The index is checked against the live Count on each step, so items added during
			// enumeration are visited and no modification exception is raised.
			return (++idx < xmlNodesList.Count);
		}

		/// <summary>
		/// Resets the position before the first node.
		/// </summary>
		public void Reset () {
			idx = -1;
		}
	}
}
