using System;
using System.Text;

namespace qualenix
{
    /// <summary>Read the XML document</summary>
    public class xmlReader: IDisposable
    {
        /// <summary>
        /// Owned by this reader only when DisposeDoc is true; the constructor taking a document
        /// leaves DisposeDoc false, so the caller keeps ownership.
        /// </summary>
        private xmlDocument doc;
        ///<summary>Current xml node</summary>
        private xmlNode current;
        ///<summary>Current nested node level</summary>
        private int level;
        /// <summary>Occurs at the document start</summary>
        public event EventHandler<DocumentReadingEventArgs> OnStartDocument;
        /// <summary>Occurs at the document end</summary>
        public event EventHandler<DocumentReadingEventArgs> OnEndDocument;
        /// <summary>Occurs at the XML tag start</summary>
        public event EventHandler<NodeReadingEventArgs> OnStartNode;
        /// <summary>Occurs at the XML tag end</summary>
        public event EventHandler<NodeReadingEventArgs> OnEndNode;

        /// <summary>Dispose the xml document</summary>
        public bool DisposeDoc { get; set; }

        /// <summary>Get the nested XML node level</summary>
        public int Level { get { return level; } }
        
        /// <summary>Get the current node</summary>
        public xmlNode CurrentNode { get { return current; } }
        
        /// <summary>Get the reading document</summary>
        public xmlDocument Document { get { return doc; } }

        /// <summary>Initialize a new instance of the xmlReader</summary>
        /// <param name="xml">The xml string</param>
        public xmlReader(string xml)
        {
            doc = new xmlDocument(xml);

            // Dispose the xml document by default
            DisposeDoc = true;

            if (doc == null)
                throw new Exception("doc == null");

            if (!string.IsNullOrEmpty(doc.Error))
                throw new Exception(doc.Error);
        }

        /// <summary>Initialize a new instance of the xmlReader</summary>
        /// <param name="doc"></param>
        public xmlReader(xmlDocument doc)
        {
            // DisposeDoc stays false here, so disposing the reader leaves the caller's document
            // alive.
            this.doc = doc;
        }

        /// <summary>Perform the object disposing</summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Perform the object disposing</summary>
        /// <param name="disposing">&nbsp;</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose with DisposeDoc set releases anything; the finalizer path
            // releases nothing.
            if (disposing && DisposeDoc)
            {
                if (doc != null)
                {
                    doc.Dispose();
                    // Clearing the field makes any later Read return null instead of using a
                    // released document.
                    doc = null;
                }
                if (current != null)
                {
                    current.Dispose();
                    current = null;
                }
            }
        }

        /// <summary>Object desctructor</summary>
        ~xmlReader()
        {
            Dispose(false);
        }

        /// <summary>Perform the OnStartDocument event</summary>
        /// <param name="sender">&nbsp;</param>
        /// <param name="e">&nbsp;</param>
        protected virtual void RaiseOnStartDocument(object sender, DocumentReadingEventArgs e)
        {
            var handler = OnStartDocument;
            if (handler != null)
                handler(sender, e);
        }
        /// <summary>Perform the OnEndDocument event</summary>
        /// <param name="sender">&nbsp;</param>
        /// <param name="e">&nbsp;</param>
        protected virtual void RaiseOnEndDocument(object sender, DocumentReadingEventArgs e)
        {
            var handler = OnEndDocument;
            if (handler != null)
                handler(sender, e);
        }
        /// <summary>Perform the OnStartNode event</summary>
        /// <param name="sender">&nbsp;</param>
        /// <param name="e">&nbsp;</param>
        protected virtual void RaiseOnStartNode(object sender, NodeReadingEventArgs e)
        {
            var handler = OnStartNode;
            if (handler != null)
                handler(sender, e);
        }
        /// <summary>Perform the OnEndNode event</summary>
        /// <param name="sender">&nbsp;</param>
        /// <param name="e">&nbsp;</param>
        protected virtual void RaiseOnEndNode(object sender, NodeReadingEventArgs e)
        {
            var handler = OnEndNode;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>Read the document to the end</summary>
        public void ReadToTheEnd()
        {
            // Stops when current becomes null, which is after the last node or after the first
            // call on an empty document.
            do
            {
                Read();
            } while (current != null);
        }
        
        /// <summary>Read the next node</summary>
        /// <returns>If null no more nodes</returns>
        public xmlNode Read()
        {
            if (doc == null) return null;

            // If the current is the first node
            if (current == null)
            {
                // Raise the OnStartDocument event
                RaiseOnStartDocument(this, new DocumentReadingEventArgs(doc));

                // Get the child nodes count
                if (doc.ChildNodes.Count == 0)
                {
                    RaiseOnEndDocument(this, new DocumentReadingEventArgs(doc));
                    return null; // empty document
                }

                // current is null both before the first read and after the end, so a Read after
                // the end starts the walk over and raises OnStartDocument again.
                current = doc.ChildNodes[0];
                // A leaf gets its start and end events together; nodes with children get their end
                // event later from GetParentNext.
                RaiseNodeEvents();
                return current;
            }

            // Can enter to the current node
            if (current.ChildNodes.Count > 0)
            {
                // Level rises before stepping into the first child, so the document's own children
                // are at level 0.
                level++;
                current = current.ChildNodes[0];
                RaiseNodeEvents();
                return current;
            }

            // Exit to the next node in the same level
            var next = current.NextSibling;
            // A sibling keeps the same level.
            if (next != null)
            {
                current = next;
                RaiseNodeEvents();
                return current;
            }

            // Exit to the parent next node 
            current = GetParentNext();

            // Raise the node events
            if (current != null)
                RaiseNodeEvents();

            else // end of document, OnEndDocument was raised by GetParentNext
            {
                current = null;
            }

            return current;
        }
        ///<summary>Get the parent next node</summary>
        ///<returns>Null if no there is no more parents</returns>
        private xmlNode GetParentNext()
        {
            if (current == null)
                return null;

            xmlNode parent_next = null;
            do // go to the next parent
            {
                // Each step up lowers the level before the end event, so the ancestor's end
                // carries its own level. For example, leaving a last child at level 2 whose parent
                // is also last raises ends at level 1 and then level 0.
                level--;
                current = current.ParentNode;

                // Reaching the document means every node has been closed; the loop stops with
                // parent_next still null.
                if (current is xmlDocument)
                {
                    RaiseOnEndDocument(this, new DocumentReadingEventArgs(doc));
                    break;
                }

                // The old parent end
                RaiseOnEndNode(this, new NodeReadingEventArgs(current, level));

                // Keeps climbing while the ancestor has no next sibling.
                parent_next = current.NextSibling;
            } while (parent_next == null);

            // Current is the parent next node
            current = parent_next;
            return current;
        }
        ///<summary>Raise the node start and end events</summary>
        private void RaiseNodeEvents()
        {
            NodeReadingEventArgs e = new NodeReadingEventArgs(current, level);

            RaiseOnStartNode(this, e);

            // Read never steps back onto a leaf, so its end event must be raised now.
            if (current.ChildNodes.Count == 0)
                RaiseOnEndNode(this, new NodeReadingEventArgs(current, level));
        }

        /// <summary>Gets the start text of the node</summary>
        /// <param name="value">&nbsp;</param>
        /// <returns>The begin node text</returns>
        public static string GetStartNodeText(xmlNode value)
        {
            return GetStartNodeText(value, 0);
        }
        /// <summary>Gets the start text of the node</summary>
        /// <param name="value">&nbsp;</param>
        /// <param name="indent">&nbsp;</param>
        /// <returns>The begin node text</returns>
        public static string GetStartNodeText(xmlNode value, int indent)
        {
            if (value == null) 
                return string.Empty;

            // Text is returned as its XML without the indentation prefix.
            if (value is xmlText)
                return value.XML;

            // Negative indent makes the StringBuilder constructor throw
            // ArgumentOutOfRangeException.
            StringBuilder sb = GetStringBuilder(indent);
            
            // shortcut to the node without childs
            if (value.ChildNodes.Count == 0)
                return (sb == null ? null : sb.ToString()) + value.GetXML(0);

            // A node with children yields only its opening tag; the closing tag comes from
            // GetEndNodeText.
            sb.Append('<');
            sb.Append(value.Name);

            // Append the attributes
            xmlNodeList list = ((xmlElement) value).Attributes;
            // Each value is written between double quotes exactly as Value returns it.
            for (int i = 0; i < list.Count; i++)
                sb.Append(' ').Append(list[i].Name).Append("=\"").Append(list[i].Value).Append('"');

            sb.Append('>');
            return sb.ToString();
        }
        /// <summary>Gets the end text of the node</summary>
        /// <param name="value">&nbsp;</param>
        /// <returns>The end node text</returns>
        public static string GetEndNodeText(xmlNode value)
        {
            return GetEndNodeText(value, 0);
        }
        /// <summary>Gets the end text of the node</summary>
        /// <param name="value">&nbsp;</param>
        /// <param name="indent">&nbsp;</param>
        /// <returns>The end node text</returns>
        public static string GetEndNodeText(xmlNode value, int indent)
        {
            if (value == null) 
                return string.Empty;

            StringBuilder sb = GetStringBuilder(indent);
            sb.Append("</").Append(value.Name).Append('>');
            return sb.ToString();
        }

        private static StringBuilder GetStringBuilder(int indent)
        {
            // Capacity matches the tab count, for example indent 3 gives three tabs; indent 0
            // gives an empty prefix.
            StringBuilder sb = new StringBuilder(indent);
            for (int i = 1; i <= indent; i++)
                sb.Append('\t');

            return sb;
        }
    }
}
