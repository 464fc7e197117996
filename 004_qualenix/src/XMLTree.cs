/*
 * Shows one or more XML documents as a tree built from each document's structure description, and
 * turns tree nodes into slash-separated paths. AddXml loads doc.StructXML into a second document,
 * appends a root node tagged with the original document, and CreateNode recursively adds a node
 * for each child element, tagged with one path segment. DocMap maps each id to its root label,
 * which Remove uses to find the root to drop. GetPath joins string tags upward for dragging,
 * PathList and the double-click query, and TrimPathLevel strips leading segments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraTreeList;

namespace qualenix
{
    public partial class XMLTree : QualenixControl
    {
        public int TrimPathLevel;
        /// <summary>
        /// Maps an id to its root node's display label; Remove matches roots by this label, not by
        /// id.
        /// </summary>
        public Dictionary<string, string> DocMap = new Dictionary<string, string>();

		public List<string> PathList
		{
			get
			{
				// For each root, prefixes every leaf path below it with the root label, one path
				// per line. Slashes in the label become backslashes so the label stays a single
				// segment. A root with no children still yields "label/", because splitting an
				// empty string gives one empty item.
				StringBuilder sb = new StringBuilder();

				foreach (TreeListNode node in treeList.Nodes)
				{
					string name = node.GetDisplayText(0).Replace('/', '\\');

					foreach (string s in GetPathList(node.Nodes).Split('\n'))
					{
						if (sb.Length > 0)
							sb.Append('\n');

						sb.Append(name);
						sb.Append('/');
						sb.Append(s);
					}
				};

				return new List<string>(sb.ToString().Split('\n'));
			}
		}

        public XMLTree()
        {
            InitializeComponent();
            treeList.SelectImageList = ImageList;
        }

        public void Clear()
        {
            treeList.Nodes.Clear();
            DocMap.Clear();
        }

        public void Expand()
        {
            treeList.ExpandAll();
        }

		/// <summary>
		/// Depth-first and newline-joined: only childless nodes contribute a path, and inner nodes
		/// just recurse. Leaf paths are trimmed by TrimPathLevel and never include the root label,
		/// because the root's tag is not a string.
		/// </summary>
		private string GetPathList(TreeListNodes nodes)
		{
			StringBuilder sb = new StringBuilder();

			foreach (TreeListNode node in nodes)
			{
                if (sb.Length > 0)
					sb.Append('\n');

				sb.Append(node.Nodes.Count > 0 ? GetPathList(node.Nodes) : GetPath(node, false, true));
			}

			return sb.ToString();
		}

        public void AddXml(xmlDocument doc, string id)
        {
            if (doc == null)
                return;

            using (new WaitCursor())
            {
                // Removing first lets the same id be added again without DocMap.Add throwing on a
                // duplicate key, and the old tree is replaced.
                Remove(id);

                var doc_displ = id;
                qualenix.Item item = null;

                // Only ids that are not a qualenix or ODBC address and not an existing file are
                // looked up as items, to get a friendlier label and icon.
                if ((!id.StartsWith("qualenix://")) && (!id.StartsWith("ODBC:")) && (!System.IO.File.Exists(id)))
                {
                    item = Common.Connection.FindExtendedItem(id);
                    if (item != null)
                        doc_displ = item.TypeLabel + ": " + item.DisplayLabel;
                }
                using (xmlDocument odoc = new xmlDocument())
                {
                    // The tree shows the structure XML, not the document itself; doc is kept on
                    // the root's Tag for the double-click query.
                    odoc.LoadXML(doc.StructXML);

                    DocMap.Add(id, doc_displ);
                    doc.Name = doc_displ;

                    treeList.BeginUpdate();

                    TreeListNode node = treeList.AppendNode(doc, null);

                    node.SetValue(0, doc_displ);
                    // A non-string tag ends GetPath's upward walk, and it is how
                    // OnDoubleClickTreeList finds the document.
                    node.Tag = doc;
                    CreateNode(odoc.Root, node);

                    if (item != null)
                    {
                        node.ImageIndex = item.ImageIndex;
                        node.SelectImageIndex = item.ImageIndex;
                    }

                    // Expands every root and its direct children, not just the new document.
                    foreach (TreeListNode nd in treeList.Nodes)
                    {
                        nd.Expanded = true;
                        foreach (TreeListNode child in nd.Nodes)
                            child.Expanded = true;
                    }

                    treeList.EndUpdate();
                }
            }
        }


        public void Remove(string id)
        {
            if (!DocMap.ContainsKey(id))
                return;
            string label = DocMap[id];
            
            // Removes only the first root whose text equals the stored label.
            foreach (TreeListNode node in treeList.Nodes.Where(node => node.GetDisplayText(0) == label))
            {
                treeList.Nodes.Remove(node);
                break;
            }

            DocMap.Remove(id);
        }

        private void CreateNode(xmlNode xml_node, TreeListNode tree_node)
        {
            if (xml_node == null)
                return;

            foreach (qualenix.xmlElement child in xml_node.ChildElements)
            {
                TreeListNode node = treeList.AppendNode(child, tree_node);
                // "c" is read as an occurrence count: above 1 it selects the Multiple icon and
                // adds a suffix, so element "row" with c=3 shows "<row> [3]".
                int c = child.GetInt("c");

                int img_idx = -1;
                string s = child.GetAttribute("n");

                if (child.Name == "E")
                { 
                    s = "<" + s + ">";
                    if (c <= 1)
                        img_idx = Images.GetImageIndex(Icons.XmlElement);
                    else
                        img_idx = Images.GetImageIndex(Icons.XmlElement, Icons.Multiple);
                }
                else if (child.Name == "A")
                {
                    // A field known to Class supplies its own icon. Otherwise the first matching
                    // rule wins: a name ending in "id", then "link", then a true/false value, a
                    // parsable date, a decimal, else string. So "userid" with value "5" gets the
                    // Id icon, not Number.
                    var field = Class?.GetFieldByPath(child.Path);

                    if (field == null)
                    {
                        string name = s.ToLower(); // attribute name
                        string value = child.Value.ToLower(); // attribute value

                        if (name.EndsWith("id"))
                        {
                            img_idx = Images.GetImageIndex(Icons.Id);
                        }
                        else if (name.Equals("link"))
                        {
                            img_idx = Images.GetImageIndex(Icons.Link);
                        }
                        else if (value == "true" || value == "false")
                        {
                            img_idx = Images.GetImageIndex(Icons.Boolean);
                        }
                        else if (Utils.StringToDateTime(value) != DateTime.MinValue)
                        {
                            img_idx = Images.GetImageIndex(Icons.DateTime);
                        }
                        else
                        {
                            Decimal testDecimal;
                            if (Decimal.TryParse(value, out testDecimal))
                                img_idx = Images.GetImageIndex(Icons.Number);
                            else
                                img_idx = Images.GetImageIndex(Icons.String);
                        }

                    }
                    else
                        img_idx = field.ImageIndex;
                }

                if (c > 1)
                    s += " [" + c.ToString() + "]";

                node.SetValue(0, s);
                node.ImageIndex = node.SelectImageIndex = img_idx;

                // Tag holds the node's path segment. Other element names get no string tag, so
                // GetPath stops there.
                if (child.Name == "A")
                    node.Tag = "@" + child.GetAttribute("n");
                else if (child.Name == "E")
                    node.Tag = child.GetAttribute("n");
                else if (child.Name == "CDATA")
                    node.Tag = "cdata()";
                else if (child.Name == "TEXT")
                    node.Tag = "text()";

                CreateNode(child, node);
            }
        }

        public void AddXml(string XML, string label)
        {
            xmlDocument doc = new xmlDocument();
            doc.LoadXML(XML);
            AddXml(doc, label);
        }

        private string GetPath(TreeListNode node, bool correct, bool use_trim)
        {
            string s = "";
            // Walks upward, prepending each tag. For example, tags "item" then "@id" give
            // "item/@id". The walk stops at the root, whose tag is the document.
            while (node != null && node.Tag != null && node.Tag is string)
            {
                if (!String.IsNullOrEmpty(s))
                    s = "/" + s;
                s = (string)node.Tag + s;
                node = node.ParentNode;
            };

            if (s.Length == 0)
                return s;

            if (!use_trim)
                return s;

            // Each pass drops text up to the first '/'. If there are fewer segments than passes,
            // the result is empty: "a/b" with 2 gives "b", then "".
            for (int i = 0; i < TrimPathLevel; i++)
            {
                int idx = s.IndexOf('/');
                s = idx < 0 ? String.Empty : s.Substring(idx + 1);
            };

            return s;
        }

        private void OnBeforeCollapseTreeList(object sender, BeforeCollapseEventArgs e)
        {
            // Only root nodes refuse to collapse.
            e.CanCollapse = e.Node.ParentNode != null;
        }

        private void OnBeforeDragTreeListNode(object sender, BeforeDragNodeEventArgs e)
        {
            // Cancels the built-in node move and drags the trimmed path string instead.
            e.CanDrag = false;
            string s = GetPath(e.Node, false, true);
			treeList.DoDragDrop(s, DragDropEffects.All);
        }

		/// <summary>
		/// Untrimmed full path of the focused node, used both as the query and as the page key.
		/// </summary>
		private string Path { get { return GetPath(treeList.FocusedNode, true, false); } }

		private void OnDoubleClickTreeList(object sender, EventArgs e)
        {
			if (treeList.FocusedNode == null)
				return;

			TreeListNode node = treeList.FocusedNode;
			// Climbs to the root that carries the xmlDocument.
			while (node != null && (node.Tag as xmlDocument) == null)
				node = node.ParentNode;

			if (node == null)
				return;

            xmlDocument doc = node.Tag as xmlDocument;
            if (doc == null)
                return;

			// An empty query result opens nothing.
			string xml = doc.XQuery(Path);
			if (xml.Length == 0)
				return;

            string title = treeList.FocusedNode.GetDisplayText(0);

			// Without a page control the XML opens in a separate viewer; otherwise it is added as
			// a page keyed by Path.
			if (HostForm.PageControl == null)
			{
				Common.ShowXml(xml, title);
				return;
			}

			XmlControl control = new XmlControl { XML = xml, Text = title };

			HostForm.AddControl(Path, control);
		}

        private void XMLTree_VisibleChanged(object sender, EventArgs e)
        {
            // The icon-size setting is re-read each time the control becomes visible, and not in
            // the designer.
            if (!DesignMode && Visible)
                treeList.SelectImageList = Common.CheckParam("Вид/Крупные иконки в проводнике", false) ? Images.ImageList32 : Images.ImageList;
        }
	}
}
