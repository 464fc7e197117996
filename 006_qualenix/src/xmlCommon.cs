/*
 * Merges a computed element tree into an object element tree, pairing child elements by name and
 * "__id" attribute and recursing into each pair; XPathLiteral quotes the id for the lookup.
 */
using System;

using Wintellect.PowerCollections;

namespace qualenix {
	public static class xmlCommon {
		public static volatile IntPtr ConnectionPtr = IntPtr.Zero;

		public static void UpdateObjectXml(xmlElement obj_doc, xmlElement calc_doc) {
			if(obj_doc == null || calc_doc == null) {
				return;
			}
			obj_doc.Attributes.RemoveAll();
			obj_doc.AppendList(calc_doc.Attributes);

			using(xmlNodeList node_list = calc_doc.ChildElements) {
				Set<string> ids = new Set<string>();
				foreach (xmlElement child in node_list) {
					string id = child.GetAttribute("__id");

					if(String.IsNullOrEmpty(id)) {
						obj_doc.AppendChild(child);
						continue;
					}

					// Records every incoming id so the later pass can drop object children whose
					// id no longer appears; children without an id are never removed.
					ids.Add(id);
					xmlElement node = obj_doc.SelectElement(
						child.Name + "[@__id = " + XPathLiteral(id) + "]"
					);
					if(node != null) {
						UpdateObjectXml(node, child);
					}
					else {
						obj_doc.AppendChild(child);
					}
				}

				using(xmlNodeList obj_list = obj_doc.ChildElements) {
					foreach (xmlElement child in obj_list) {
						string id = child.GetAttribute("__id");
						if (!String.IsNullOrEmpty(id) && !ids.Contains(id)) {
							child.Remove();
						}
					}
				}
				ids.Clear();
			}
		}

		/// <summary>
		/// Picks the quote kind the value lacks; with both kinds, as in a'b"c, it yields
		/// concat('a', "'", 'b"c').
		/// </summary>
		private static string XPathLiteral(string value) {
			if (value.IndexOf('\'') < 0) {
				return "'" + value + "'";
			}
			if (value.IndexOf('"') < 0) {
				return "\"" + value + "\"";
			}
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}
	}
}
