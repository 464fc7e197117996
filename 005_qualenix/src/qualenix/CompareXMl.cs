/*
 * Compares two XML documents and writes the reduced first document out as indented text. The
 * constructor walks the first document's tree. For each element it finds a counterpart in the
 * second document, either by name or by a key attribute. It removes from the first document every
 * attribute whose value equals the counterpart's, then prunes elements left with neither
 * attributes nor children. Finally it renders what remains into a string builder that getBildXml
 * returns. The first document is changed in place, and the type argument decides which key
 * attributes are tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace qualenix
{
    public class CompareXMl
    {
        /// <summary>
        /// Filled only once, by formatXMl at the end of the constructor; it stays empty when the
        /// first document has no Root.
        /// </summary>
        private readonly StringBuilder bildxml;

        public CompareXMl(xmlDocument xmlOne, xmlDocument xmlTwo,ItemType type)
        {
            bildxml = new StringBuilder();
            // Comparing and pruning need both roots, but formatting below runs either way.
            if (xmlOne.DocumentElement != null && xmlTwo.DocumentElement != null)
            {
                // Only tgClass and Tables compare; any other type goes straight to pruning, so
                // only elements with no attributes and no children are removed.
                if (type == ItemType.tgClass)
                {
                    compareRootElementsClass(xmlOne.DocumentElement, xmlTwo.DocumentElement, 0);
                }
                else if (type == ItemType.Tables)
                {
                    compareRootElementsObject(xmlOne.DocumentElement, xmlTwo.DocumentElement, 0);
                }
                // Runs after comparison so that elements stripped of all matching attributes, with
                // no surviving children, are removed too.
                deleteEmptyElement(xmlOne.DocumentElement, 0);
            }
            formatXMl(xmlOne, 0);
        }

        private static void compareRootElementsClass(xmlElement rootOne, xmlElement rootTwo, int spaces)
        {
            checkNameAndValue(rootOne, rootTwo);
            var children = rootOne.ChildElements;
            for (int i = 0; i < children.Count; i++)
            {
                // Each top-level child is looked up under the second root, and its descendants are
                // then looked up under whatever that match returns.
                compareElementClass(((xmlElement)children[i]), rootTwo, spaces);
            }
        }

        private static void compareElementClass(xmlElement elementOne, xmlElement elementTwo, int spaces)
        {
            xmlElement sec_elem;
            // Without attributes there is no key, so the first element of the same name under the
            // counterpart is used.
            if (elementOne.Attributes.Count == 0)
                sec_elem = (xmlElement)elementTwo.SelectSingleNode(elementOne.Name);
            else
                sec_elem = FindElement(elementOne, elementTwo, new[] { "Name", elementOne.Attributes[0].Name });
            // An unmatched element keeps all its attributes, and its subtree is not compared.
            if (sec_elem == null) return;

            checkNameAndValue(elementOne, sec_elem);
            var children = elementOne.ChildElements;
            for (int i = 0; i < children.Count; i++)
            {
                compareElementClass(((xmlElement)children[i]), sec_elem, spaces);
            }
        }

        private static void compareRootElementsObject(xmlElement rootOne, xmlElement rootTwo, int spaces)
        {
            checkNameAndValue(rootOne, rootTwo);
            var children = rootOne.ChildElements;
            for (int i = 0; i < children.Count; i++)
            {
                compareElementObject(((xmlElement)children[i]), rootTwo, spaces);
            }
        }

        private static void compareElementObject(xmlElement elementOne, xmlElement elementTwo, int spaces)
        {
            xmlElement sec_elem;
            // Object elements are keyed by oid, then name, then id, then their own first
            // attribute; class elements use Name, then their first attribute.
            if (elementOne.Attributes.Count == 0)
                sec_elem = (xmlElement)elementTwo.SelectSingleNode(elementOne.Name);
            else
                sec_elem = FindElement(elementOne, elementTwo, new[] { "oid", "name", "id", elementOne.Attributes[0].Name });

            if (sec_elem == null) return;
            checkNameAndValue(elementOne, sec_elem);
            var children = elementOne.ChildElements;
            for (int i = 0; i < children.Count; i++)
            {
                compareElementObject(((xmlElement)children[i]), sec_elem, spaces);
            }
        }

        private static xmlElement FindElement(xmlElement elementOne, xmlElement elementTwo, string[] attrs)
        {
            var sb = new StringBuilder(attrs.Length * 64);
            // For attrs { "oid", "id" } this builds "if (string-length(@oid) > 0) then
            // concat('[@oid = \"', @oid, '\"]') else if (string-length(@id) > 0) then concat(...)
            // else ()", choosing the first listed attribute with a non-empty value.
            for (int i = 0; i < attrs.Length; i++)
            {
                if (i > 0) sb.Append(" else ");
                var attr = attrs[i];
                sb.Append("if (string-length(@");
                sb.Append(attr);
                sb.Append(") > 0) then concat('[@");
                sb.Append(attr);
                sb.Append(" = \"', @");
                sb.Append(attr);
                sb.Append(", '\"]')");
            }
            sb.Append(" else ()");
            // The expression is appended directly after the element name, and whatever XQuery
            // returns is used as the path searched under elementTwo.
            return (xmlElement)elementTwo.SelectSingleNode(elementOne.XQuery(elementOne.Name + sb));
        }

        private static void checkNameAndValue(xmlElement one, xmlElement two)
        {
            var oneAttrs = one.Attributes;
            for (int i = 0; i < oneAttrs.Count; i++)
            {
                var attrValue = two.GetAttribute(oneAttrs[i].Name);
                // An empty value on the second element never counts as a match, so an attribute
                // the counterpart lacks is kept.
                if (!string.IsNullOrEmpty(attrValue) && oneAttrs[i].Value.Equals(attrValue))
                {
                    one.RemoveAttribute(oneAttrs[i].Name);
                }
            }
        }

        private static void deleteEmptyElement(xmlElement element, int spaces)
        {
            var children = element.ChildElements;
            var attrs = element.Attributes;
            if (children.Count != 0)
            {
                // Children are visited from last to first, so removing one does not shift the
                // indexes still to be visited.
                for (int i = children.Count; i > 0; i--)
                {
                    deleteEmptyElement(((xmlElement)children[i - 1]), spaces);
                }
                // Checked again after recursion, so a parent whose children were all removed and
                // which has no attributes goes as well.
                if (children.Count == 0 && attrs.Count == 0)
                {
                    element.Remove();
                }
            }
            else if (attrs.Count == 0)
            {
                element.Remove();
            }
        }

        private void formatXMl(xmlDocument xmlOne, int spaces)
        {
            if (xmlOne.Root == null)
                return;
            var attr = xmlOne.Root.Attributes;
            // The root is written by hand as name = "value" pairs, followed by its children
            // through xmlFormat and a closing tag.
            this.bildxml.Append('<');
            this.bildxml.Append(xmlOne.Root.Name);
            this.bildxml.Append(' ');
            for (int i = 0; i < attr.Count; i++)
            {
                this.bildxml.Append(attr[i].Name);
                this.bildxml.Append(" = \"");
                this.bildxml.Append(attr[i].Value);
                this.bildxml.Append("\" ");
            }
            this.bildxml.Append("> \n");
            this.xmlFormat(xmlOne, spaces);
            this.bildxml.Append("\n</");
            this.bildxml.Append(xmlOne.Root.Name);
            this.bildxml.Append("> ");
        }

        private void xmlFormat(xmlDocument xml, int spaces) 
        {
            if (xml.DocumentElement == null) 
                return;
            var root = xml.DocumentElement.ChildElements;
            for (int i = 0; i < root.Count; i++)
            {
                printXml(((xmlElement)root[i]), spaces);
            }
        }

        private void printXml(xmlElement elem, int spaces)
        {
            // Incremented on entry, so a top-level child passed 0 by xmlFormat is indented by one
            // tab.
            spaces++;
            if (elem.ChildElements.Count == 0)
            {
                this.bildxml.Append(Space(spaces));
                // A leaf is written from its own XML text rather than rebuilt attribute by
                // attribute.
                this.bildxml.Append(elem.XML);
                this.bildxml.Append('\n');
                return;
            }
            var attributes = elem.Attributes;
            this.bildxml.Append(Space(spaces));
            this.bildxml.Append('<');
            this.bildxml.Append(elem.Name);
            this.bildxml.Append(' ');
            for (int i = 0; i < attributes.Count; i++)
            {
                this.bildxml.Append(attributes[i].Name);
                this.bildxml.Append(" = \"");
                this.bildxml.Append(attributes[i].Value);
                this.bildxml.Append("\" ");
            }
            this.bildxml.Append("> \n");

            var children = elem.ChildElements;
            for (int i = 0; i < children.Count; i++)
            {
                if (((xmlElement)children[i]).ChildElements.Count != 0)
                {
                    printXml(((xmlElement)children[i]), spaces + 1);
                }
                else
                {
                    this.bildxml.Append(Space(spaces + 1));
                    this.bildxml.Append(children[i].XML);
                    this.bildxml.Append('\n');
                }
            }
            this.bildxml.Append(Space(spaces));
            this.bildxml.Append("</");
            this.bildxml.Append(elem.Name);
            this.bildxml.Append("> \n");
        }

        public string Space(int n)
        {
            // Indentation uses tabs only; for example, n = 2 gives "\t\t".
            return new string('\t', n);
        }

        public string getBildXml()
        {
            return bildxml.ToString();
        }

    }
}
