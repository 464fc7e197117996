/*
 * Keeps an XQuery text, its [#name#] parameters, output field definitions and a data source
 * reference as attributes and child elements of one XML element, and turns them into a DataSet on
 * demand. The source comes from the SourceXML or SourcePath attribute and is resolved into an
 * item, a loaded document or a folder of XML files. The query runs against it with parameter
 * values pasted in, and the result XML is loaded into a DataSet whose columns follow the Field
 * elements. The DataSet, parsed source, resolved item and context class are cached in fields, and
 * setters that change what they depend on reset those caches.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using qualenix.XQTesting;
using System.IO;
using System.Text.RegularExpressions;
using Wintellect.PowerCollections;

namespace qualenix {
    public class XQueryDataSource : IDisposable {
        public event XQChange Changed;
        public event XQueryChange XQueryChanged;

        /// <summary>
        /// Document created by the file constructor or by Clear. The public Dispose releases it.
        /// </summary>
        private xmlDocument              doc        = null;
        private xmlDocument              sourceDoc  = null;
        /// <summary>
        /// Cached query result. Null means it must be rebuilt on the next DataSet read.
        /// </summary>
        private DataSet                  ds         = null;
        private xmlElement               root       = null;
        private Class                    contextClass = null;
        private QualenixItem                  sourceItem = null;
        /// <summary>
        /// Cached Param children, set back to null whenever Param elements are added, removed or
        /// renamed so the next Params read selects them again.
        /// </summary>
        private xmlNodeList              paramsList = null;
        /// <summary>
        /// Zero means the XQuery overloads without a timeout are called.
        /// </summary>
        public  uint                     TimeOut    {get;set;}

        #region Properties
        public Class ContextClass {
            get {
                if (contextClass != null) return contextClass;
                // Walks from Root up through parent elements and stops at the first element for
                // which FindClass returns a class. If none is found, the field stays null and the
                // search repeats on the next read.
                for (xmlElement el = Root; el!=null && contextClass==null; el = el.ParentNode as xmlElement)
                    contextClass = Common.Connection.FindClass(el, false);
                return contextClass;
            }
            set {
                // Compares through the getter, so assigning the class the lookup would find anyway
                // changes nothing. Otherwise the link attribute gets the class FullId, or null
                // when clearing.
                if (ContextClass == value) return;
                string link = value==null? null: value.FullId;
                if (Root!=null) Root.SetAttribute("link", link);
                ds = null;
                contextClass = value;
            }
        }
        public DataSet DataSet {
            get{
                if (ds!=null) return ds;
                lock(this) {
                    string data;
                    #region query
                    // A blank query throws EmptyQueryException before any source is touched.
                    // Otherwise each [#key#] placeholder is replaced by its Param value.
                    string xq = this.XQuery.Trim();
                    if (xq.Length>0) xq = PasteParamsIntoXQ(xq);
                    else throw new EmptyQueryException();
                    #endregion
                    // An Index item runs the query itself. Any other source that isn't Папка
                    // queries SourceDoc, or a scratch <TEST/> document when no source document
                    // resolves, so queries that only use doc() or constants still produce data.
                    if (SourceItem is Index)
                        data = (SourceItem as Index).XQuery(xq);
                    else
                        if (SourceType != SourceType.Папка) {
                            // кверим
                            if (SourceDoc!=null)
                                data = (TimeOut==0)? SourceDoc.XQuery(xq): SourceDoc.XQuery(xq, TimeOut);
                            else using (xmlDocument tmpDoc = new xmlDocument("<TEST/>"))
                                data = (TimeOut==0)? tmpDoc.XQuery(xq): tmpDoc.XQuery(xq, TimeOut);
                        } else {
                            // Folder mode loads each top-level *.xml file into one reused document
                            // and appends each per-file result inside a <DATA> wrapper. Two files
                            // that each return <R/> give <DATA><R/><R/></DATA>.
                            if (!Directory.Exists(SourcePath))
                                throw new QualenixException("Папка " + SourcePath + " не найдена");
                            StringBuilder sb = new StringBuilder();
                            string[] files = Directory.GetFiles(SourcePath, "*.xml");
                            sb.Append("<DATA>");
                            using (xmlDocument doc = new xmlDocument()) {
                                foreach (string filename in files) {
                                    doc.Load(filename);
                                    sb.Append((TimeOut != 0) ? doc.XQuery(xq, TimeOut) : doc.XQuery(xq));
                                }
                            }
                            sb.Append("</DATA>");
                            data = sb.ToString();
                        }
                    xmlDocument dataDoc = new xmlDocument();
                    dataDoc.LoadXML(data);

                    ItemList columns = new ItemList();
                    // One VirtualField is built per Field element, keyed by its key attribute,
                    // with label, type and format looked up again by that key. With no Field
                    // elements, the DataSet is built from the result root alone.
                    foreach (string key in Fields.Cast<xmlElement>().Select(el => el.GetAttribute("key")))
                        columns.Add(new VirtualField(key, GetFieldLabel(key), GetFieldType(key), GetFieldFormat(key)));
                    ds = columns.Count>0? new DataSet(dataDoc.Root, columns, null): new DataSet(dataDoc.Root);
                }
                return ds;
            }
        }
        public xmlNodeList Fields {
            get { return Root==null? null: Root.SelectNodes("Field"); }
        }
        public bool IncludeSourceXML {
            get {
                // Any non-empty SourceXML attribute makes the source inline text, taking
                // precedence over SourcePath.
                return !string.IsNullOrEmpty(Root!=null? Root.GetAttribute("SourceXML"): null);
            }
        }
        public xmlNodeList Params {
            get { 
                if (paramsList==null && Root!=null) paramsList = Root.SelectNodes("Param");
                return paramsList;
            }
        }
        public xmlElement Root {
            get {
                if (root==null) {
                    // If no root is set, or it was set to null, a new <XQuery/> element is created
                    // and kept. Its document lives only in this local, not in the doc field.
                    xmlDocument doc = new xmlDocument();
                    doc.LoadXML("<XQuery/>");
                    root = doc.Root;
                }
                return root;
            }
            set {
                if (Root==value) return;
                root = value;
                ds = null;
            }
        }
        public xmlDocument SourceDoc {
            get {
                GetSourceDoc();
                return sourceDoc;
            }
            set {
                if (sourceDoc==value) return;
                // SourcePath is assigned first because its setter clears sourceDoc, the item,
                // inline XML and the DataSet, and raises Changed. Only then is the new document
                // stored.
                SourcePath = value.Path;
                sourceDoc = value;
            }
        }
        public QualenixItem SourceItem {
            get {
                sourceItem = GetSourceItem();
                return (QualenixItem) sourceItem;
            }
        }
        public string SourcePath {
            get {
                xmlElement el = Root;
                return el==null? string.Empty: el.GetAttribute("SourcePath");
            }
            set {
                if (SourcePath==value) return;
                sourceItem = null;
                // Switching to a path removes the SourceXML attribute, so IncludeSourceXML turns
                // false and SourceType is decided by the path.
                SourceXML = null;
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("qualenix") && Regex.IsMatch(value, @"H:[\d\w]{15}\/D:.*"))
                    value = "qualenix://" + value;
                xmlElement el = Root;
                if (el!=null) el.SetAttribute("SourcePath", value);
                sourceDoc = null;
                ds        = null;
                RaiseChangedEvent();
            }
        }
        public SourceType SourceType {
            get {
                // Order matters: inline XML wins, then an empty path, then the qualenix and http
                // prefixes, then an existing directory. Anything else counts as Файл.
                if (IncludeSourceXML) return qualenix.SourceType.Текст;
                if (string.IsNullOrEmpty(SourcePath)) return qualenix.SourceType.Нет;
                if (SourcePath.StartsWith("qualenix"))      return qualenix.SourceType.Item;
                if (SourcePath.StartsWith("http"))     return qualenix.SourceType.Url;
                if (Directory.Exists(SourcePath))      return qualenix.SourceType.Папка;
                return qualenix.SourceType.Файл;
            }
        }
        public string SourceXML {
            get {
                // Reading goes through SourceDoc, so it can trigger resolving and loading the
                // source.
                return SourceDoc==null || SourceDoc.Root==null? null: SourceDoc.XML;
            }
            set {
                sourceItem = null;
                ds = null;
                if (value!=null) {
                    xmlDocument doc = new xmlDocument();
                    // Text that fails to parse or has no root element is rejected, with the text
                    // attached to the exception. The attribute keeps the text with the element,
                    // while the parsed copy serves queries. SourcePath is removed directly, so no
                    // Changed event is raised.
                    if (!doc.LoadXML(value) || doc.Root==null)
                        throw new QualenixException("Неправильный формат XML", value);
                    Root.SetAttribute("SourceXML", value);
                    Root.RemoveAttribute("SourcePath");
                    this.sourceDoc = doc;
                } else {
                    Root.RemoveAttribute("SourceXML");
                    this.sourceDoc  = null;
                }
            }
        }
        public string XQuery {
            get { return Root.CDATA; }
            set {
                // Null or identical text is ignored, so no event fires for a no-op assignment.
                if (value==null || value==this.XQuery) return;
                Root.CDATA = value;
                Root.SetAttribute("Size", value.Length);
                // Param elements are synced to the new placeholders before listeners hear of the
                // change.
                CheckParams();
                ds = null;
                RaiseXQueryChanged(value);
            }
        }
        #endregion
        #region Constructor & Destructor
        public XQueryDataSource() {
        }
        public XQueryDataSource(xmlElement root) : this() {
            Root = root;
        }
        /// <summary>
        /// The loaded document is kept in doc so Dispose can release it.
        /// </summary>
        public XQueryDataSource(string fileName) : this() {
            doc = new xmlDocument();
            doc.Load(fileName);
            Root = doc.Root;
        }
        /// <summary>
        /// Dispose(false) releases nothing. Only the public Dispose frees managed objects.
        /// </summary>
        ~XQueryDataSource() {
            Dispose(false);
        }
        public void Dispose() {
            // doc and the Params list are released here, outside Dispose(bool), so a derived
            // override doesn't see them.
            if (doc!=null)        doc.Dispose();
            if (paramsList!=null) paramsList.Dispose();
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                if (ds!=null) {
                    ds.Dispose();
                    ds = null;
                }
                // A source document taken from an item's XmlDoc belongs to that item, so it is
                // only disposed when no source item resolves.
                if (sourceDoc!=null && SourceItem==null) {
                    sourceDoc.Dispose();
                    sourceDoc = null;
                }
            }
        }
        #endregion

        #region private
        private QualenixItem GetSourceItem() {
            // Lookup order is the cached item, then nothing for an empty path, then a
            // connection-wide extended lookup when there is no context class, else lookups in the
            // context class Base.
            if (sourceItem!=null) return (QualenixItem)sourceItem;
            if (string.IsNullOrEmpty(SourcePath)) return null;
            if (ContextClass==null)
                return sourceItem ?? (sourceItem = Common.Connection.FindExtendedItem(SourcePath) as QualenixItem);
            string p = SourcePath;
            if (p.Contains("C:")) p = "H:*/D:*/" + p.Substring(p.IndexOf("C:"));
            sourceItem = ContextClass.Base.FindItem(p);
            return (QualenixItem)(sourceItem ?? (sourceItem = ContextClass.Base.FindExtendedItem(SourcePath) as QualenixItem));
        }
        private void CheckParams() {
            Set<string> needed = new Set<string>();
            // Captures the name in placeholders like [#from#]. The lazy \w*? stops at the first
            // #], and empty [##] matches are dropped.
            Regex regex = new Regex(@"\[#(?<param>\w*?)#\]");
            foreach (string prm in regex.Matches(XQuery).Cast<Match>().Select(m => m.Groups["param"].Value).Where(p => !string.IsNullOrEmpty(p)))
                needed.Add(prm);
            
            Set<xmlElement> wrongs = new Set<xmlElement>();
            // With query placeholders a and b and Param elements a and c, a is kept, c is removed
            // and b is added with an empty value. A second Param with an already-matched key is
            // removed too. Removal happens after the loop, not while enumerating.
            foreach (xmlElement prm in Params)
                if (needed.Contains(prm.GetAttribute("key"))) needed.Remove(prm.GetAttribute("key"));
                else wrongs.Add(prm);
            foreach (xmlElement prm in wrongs) prm.Remove();
            foreach (string prm in needed) SetParam(prm, string.Empty);
        }
        #endregion
        #region public
        public void ClearParams() {
            if (Root!=null) Root.RemoveNodes("Param");
            paramsList = null;
            ds = null;
        }
        public void ClearFields() {
            if (Root != null) Root.RemoveNodes("Field");
            ds = null;
        }
        internal void Clear() {
            // Gives the source a fresh, empty <XQDS/> root held in doc, dropping query, params,
            // fields and source attributes. The Root setter clears the DataSet.
            doc = new xmlDocument();
            doc.LoadXML("<XQDS/>");
            Root = doc.Root;
        }
        private void GetSourceDoc() {
            // Nothing is done when a document is already loaded, there is no root, or there is
            // neither a path nor inline XML.
            if (sourceDoc!=null || Root==null || (string.IsNullOrEmpty(SourcePath) && !IncludeSourceXML)) return;
            if (IncludeSourceXML)
                sourceDoc = new xmlDocument(Root.GetAttribute("SourceXML"));
            else {
                // Fallback chain: the item's XmlDoc, then Common.GetXML on the path with any
                // exception ignored, then the result of doc('path') evaluated in a scratch
                // document.
                QualenixItem item = SourceItem;
                if (item!=null)
                    sourceDoc = item.XmlDoc;
                if (sourceDoc==null) {
                    try {sourceDoc = Common.GetXML(SourcePath);} catch {}
                    if (sourceDoc==null)
                        using (xmlDocument doc = new xmlDocument()) {
                            sourceDoc = new xmlDocument();
                            string xq = "doc('" + SourcePath + "')";
                            sourceDoc.LoadXML(doc.XQuery(xq));
                        }
                }
            }
        }
        public xmlNode GetField(string key) {
            // Matches the Field whose key attribute equals key exactly, placed in single quotes
            // inside the predicate.
            return Root==null? null: Root.SelectSingleNode("Field[@key='" + key + "']");
        }
        public string GetFieldFormat(string key) {
            // An empty key or missing root gives an empty string instead of a lookup.
            return string.IsNullOrEmpty(key) || Root == null ? string.Empty : Root.GetValue("Field[@key='" + key + "']/@format");
        }
        public string GetFieldLabel(string key) {
            return string.IsNullOrEmpty(key) || Root == null ? string.Empty : Root.GetValue("Field[@key='" + key + "']/@label");
        }
        public string GetFieldType(string key) {
            return string.IsNullOrEmpty(key) || Root == null ? string.Empty : Root.GetValue("Field[@key='" + key + "']/@type");
        }
        public string GetParam(string key) {
            return string.IsNullOrEmpty(key) || Root==null? string.Empty: Root.GetValue("Param[@key='" + key + "']/@value");
        }
        public string PasteParamsIntoXQ(string xq) {
            // Each Param replaces every occurrence of its [#key#] with its value attribute, in
            // document order. Placeholders without a Param stay in the text.
            return Params.Cast<xmlElement>().Aggregate(xq, (current, el) => current.Replace("[#" + el.GetAttribute("key") + "#]", el.GetAttribute("value")));
        }
        protected void RaiseChangedEvent() {
            // The delegate is copied to a local so a handler removed between the null check and
            // the call can't cause a null invocation.
            XQChange evt = Changed;
            if (evt!=null) evt(this);
        }
        protected void RaiseXQueryChanged(string xquery) {
            XQueryChange evt = XQueryChanged;
            // The second argument is always false from this class.
            if (evt!=null) evt(xquery, false);
        }
        public void RemoveField(string key) {
            if (string.IsNullOrEmpty(key) || Root==null) {
                return;
            }
            Root.RemoveNodes("Field[@key='" + key + "']");
            ds = null;
            RaiseChangedEvent();
        }
        public void RemoveParam(string key) {
            if (string.IsNullOrEmpty(key) || Root==null) {
                return;
            }
            Root.RemoveNodes("Param[@key='" + key + "']");
            paramsList = null;
            ds = null;
            RaiseChangedEvent();
        }
        public void RenameParam(string oldkey, string newkey) {
            if (string.IsNullOrEmpty(newkey) || Root==null) return;
            // The Param key is changed before the query text. The XQuery setter then runs
            // CheckParams, which finds the renamed Param matching the renamed placeholder and
            // keeps it. In the other order, CheckParams would remove it.
            xmlElement param = Root.SelectSingleNode("Param[@key='" + oldkey + "']") as xmlElement;
            if (param == null) return;
            param.SetAttribute("key", newkey);
            paramsList = null;

            oldkey = "[#" + oldkey + "#]";
            newkey = "[#" + newkey + "#]";
            this.XQuery = this.XQuery.Replace(oldkey, newkey);
        }
        public void SetParam(string key, object value) {
            if (string.IsNullOrEmpty(key) || Root==null) return;
            // Updates the existing Param with this key, or creates one, so keys stay unique
            // through this method.
            xmlElement prmNode = Root.SelectElement("Param[@key='" + key + "']");
            if (prmNode == null) {
                prmNode = Root.CreateChildElement("Param");
                if (prmNode==null) return;
                prmNode.SetAttribute("key", key);
            }
            prmNode.SetAttribute("value", value);
            paramsList = null;
            ds = null;
            RaiseChangedEvent();
        }
        /// <summary>
        /// Sets one named attribute on the Field for key, creating the Field if needed.
        /// </summary>
        public void SetField(string key, string name, object value) {
            if (string.IsNullOrEmpty(key) || Root==null) return;
            xmlElement fieldNode = Root.SelectElement("Field[@key='" + key + "']");
            if (fieldNode == null) {
                fieldNode = Root.CreateChildElement("Field");
                if (fieldNode==null) return;
                fieldNode.SetAttribute("key", key);
            }
            fieldNode.SetAttribute(name, value);
            ds = null;
            RaiseChangedEvent();
        }
        /// <summary>
        /// Sets label, type and format together, the three attributes the DataSet getter reads for
        /// each column.
        /// </summary>
        public void SetField(string name, string label, string type, string format) {
            if (string.IsNullOrEmpty(name) || Root==null) return;
            xmlElement fieldNode = Root.SelectElement("Field[@key='" + name + "']");
            if (fieldNode == null) {
                fieldNode = Root.CreateChildElement("Field");
                if (fieldNode==null) return;
                fieldNode.SetAttribute("key", name);
            }
            fieldNode.SetAttribute("label", label);
            fieldNode.SetAttribute("type", type);
            fieldNode.SetAttribute("format", format);
            ds = null;
            RaiseChangedEvent();
        }
        #endregion
    }
}
