/*
 * Edits and runs an XQuery against a source document, with the source's structure in a tree, the
 * query above and the result below. Setting SourcePath loads the document from a file or web
 * address, or from the XML of an item found by id in a connection, and disposes the previous
 * document. Run first compiles the query to report errors, then picks where to run it. An XQuery
 * item with no source runs through its index, a loaded source runs on the element chosen from
 * TreeContextItem, and otherwise the tester runs the query in the background and reports back
 * through tester_OnEndWork.
 */
using System;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Редактор XQuery of an XQuery item or of a class: the query (XQText) is run on the source
    /// document (SourcePath: an item, "qualenix://" and its id, or a file), whose structure is
    /// shown beside it; without a source the query is tried on the test document (XQTester).
    /// </summary>
    public class XQExplorer : QualenixControl
    {
        private ToolStrip toolStrip1;
        private ToolStripButton tbRun;
        private ToolStripLabel lbSource;
        private SplitContainer splitTree;
        private SplitContainer splitQuery;
        private XMLTree xmlTree;
        private XMLEdit xqEdit;
        private XMLEdit resultEdit;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Prefix that marks a source path as an item id; it is stripped before the lookup.
        /// </summary>
        private const string ITEM_PREFIX = "qualenix://";

        /// <summary>
        /// Runs queries in the background; it is disposed with the control.
        /// </summary>
        private readonly XQTester tester = new XQTester();
        /// <summary>
        /// Owned by the control: replaced in LoadSource and disposed there and in Dispose.
        /// </summary>
        private xmlDocument _source_doc;
        private string _source_path;

        public XQExplorer()
        {
            InitializeComponent();
            toolStrip1.ImageList = Images.ImageList;
            tbRun.ImageIndex = Images.GetImageIndex(Icons.Run);
            tester.OnEndWork += tester_OnEndWork;
        }

        public XQExplorer(Item item)
            : this()
        {
            ViewContext = item;
            XQuery xq = item as XQuery;
            if (xq != null)
                XQText = xq.XQ;
            // For any item other than a query, the class's last object becomes the source, given
            // as the prefix plus the object's full id.
            if (xq == null && Class != null && Class.LastObject != null)
                SourcePath = ITEM_PREFIX + Class.LastObject.FullId;
        }

        #region Properties
        /// <summary>
        /// Текст запроса
        /// </summary>
        public string XQText
        {
            get { return xqEdit.Text; }
            set { xqEdit.Text = value ?? string.Empty; }
        }

        /// <summary>
        /// Результат последнего выполнения
        /// </summary>
        public string Result
        {
            get { return resultEdit.Text; }
        }

        /// <summary>
        /// Источник данных запроса: an item's id (with or without "qualenix://"), a file or an address
        /// </summary>
        public string SourcePath
        {
            get { return _source_path; }
            set
            {
                // Every assignment reloads, even of the same path.
                _source_path = value;
                LoadSource();
            }
        }

        /// <summary>
        /// Поле, в контексте которого вычисляется выражение: the query runs on the field's element
        /// of the record (the record itself for a field of the class).
        /// </summary>
        public Item TreeContextItem { get; set; }

        public override string ControlType
        {
            get { return "XQuery"; }
        }

        /// <summary>
        /// Элемент документа-источника, на котором выполняется запрос
        /// </summary>
        private xmlElement ContextElement
        {
            get
            {
                if (_source_doc == null || _source_doc.Root == null) return null;
                Field field = TreeContextItem as Field;
                // Without a field, or for a field whose context path is "*", the root element is
                // the context.
                string path = field == null ? "*" : field.ContextPath;
                if (path == "*") return _source_doc.Root;
                // The first two characters of the field's path are dropped before selecting under
                // the root.
                return _source_doc.Root.SelectElement(path.Substring(2));
            }
        }
        #endregion

        #region Methods
        private void LoadSource()
        {
            // The tree and old document are cleared first, so a failed load leaves no stale source
            // on screen.
            xmlTree.Clear();
            if (_source_doc != null)
            {
                _source_doc.Dispose();
                _source_doc = null;
            }
            lbSource.Text = string.Empty;
            if (string.IsNullOrEmpty(_source_path)) return;
            try
            {
                string path = _source_path;
                if (path.StartsWith(ITEM_PREFIX, StringComparison.Ordinal))
                    path = path.Substring(ITEM_PREFIX.Length);
                // An existing file path, or text starting with http or www, is read as XML;
                // anything else is taken as an item id.
                if (System.IO.File.Exists(path) || path.StartsWith("http") || path.StartsWith("www"))
                    _source_doc = Common.GetXML(path);
                else
                {
                    // Looked up in the connection of the explorer's item, else the current one.
                    Connection connection = (ViewContext != null ? ViewContext.Connection : null) ?? Common.Connection;
                    Item item = connection == null ? null : connection.FindExtendedItem(path);
                    if (item == null)
                        throw new QualenixException("Не найден источник '" + _source_path + "'");
                    // The item's XML is wrapped in a new document owned by this control, and its
                    // label is shown on the toolbar.
                    _source_doc = new xmlDocument(item.XML);
                    lbSource.Text = item.DisplayLabel;
                }
                if (_source_doc != null)
                {
                    xmlTree.TrimPathLevel = 1;
                    xmlTree.AddXml(_source_doc, _source_path);
                }
            }
            catch (Exception e)
            {
                // Load errors are shown to the user instead of thrown, and the source stays empty.
                Messages.showException(e);
            }
        }

        /// <summary>
        /// Выполнить запрос; the result (or the error) is shown below the query.
        /// </summary>
        public void Run()
        {
            string query = XQText;
            // Compiled only to check for errors; the compiled form is disposed right away and not
            // used to run the query.
            using (XQueryCompiled xqc = XQueryCompiled.CreateForXquery(query))
            {
                if (xqc != null && !string.IsNullOrEmpty(xqc.Error))
                {
                    resultEdit.Text = xqc.Error;
                    return;
                }
            }
            // A class's query runs as its index over the class's objects (a sub-query over its query's index) and
            // gives their rows.
            XQuery xq = ViewContext as XQuery;
            // Applies only when no source is loaded; with a source, the query runs on it as for
            // any other item.
            if (xq != null && _source_doc == null)
            {
                using (new WaitCursor())
                {
                    // The class keeps one index a query name: an edited text gets an index of its own.
                    XQuery owner = xq.Owner as XQuery;
                    Index parent = owner == null ? null : owner.GetIndex();
                    // Unchanged text uses the item's own index. Edited text gets a new index on
                    // the class for a top-level query, and for a sub-query an index under its
                    // owner's index, or none when the owner has no index.
                    Index index = query == xq.XQ ? xq.GetIndex()
                        : owner == null ? new Index(xq.Class, xq.Name, "*", query, string.Empty)
                        : parent == null ? null : parent.GetIndex(xq.XQType, xq.Name, "*", query);
                    xmlElement rows = index == null ? null : index.Root;
                    // No index or no root shows an empty result.
                    resultEdit.Text = rows == null ? string.Empty : rows.OuterXml;
                }
                return;
            }
            xmlElement context = ContextElement;
            if (context == null)
            {
                // Without a source the query is tried on the test document.
                if (!tester.IsBusy)
                    tester.StartAsync(query);
                return;
            }
            using (new WaitCursor())
                resultEdit.Text = context.XQuery(query, 30u);
        }

        private void tester_OnEndWork(object sender, XQTesting.EndWorkEventArgs e)
        {
            // Completion may arrive after the control has closed; nothing is shown then.
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                // Completion can arrive on another thread, so it is posted back to the UI thread
                // before the editor is touched.
                BeginInvoke(new EventHandler<XQTesting.EndWorkEventArgs>(tester_OnEndWork), sender, e);
                return;
            }
            // The error takes precedence over the result. An exception shows its message, anything
            // else shows its string form, and null gives empty text.
            object res = e.Error ?? e.UserState;
            Exception ex = res as Exception;
            resultEdit.Text = ex != null ? ex.Message : Convert.ToString(res);
        }

        private void tbRun_Click(object sender, EventArgs e)
        {
            Run();
        }

        private void xqEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F5)
                Run();
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                // The tester is detached and disposed before the base dispose, so a late
                // completion finds no handler.
                tester.OnEndWork -= tester_OnEndWork;
                tester.Dispose();
            }
            base.Dispose(disposing);
            if (disposing)
            {
                if (_source_doc != null)
                {
                    _source_doc.Dispose();
                    _source_doc = null;
                }
                if (components != null)
                    components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbRun = new System.Windows.Forms.ToolStripButton();
            this.lbSource = new System.Windows.Forms.ToolStripLabel();
            this.splitTree = new System.Windows.Forms.SplitContainer();
            this.splitQuery = new System.Windows.Forms.SplitContainer();
            this.xmlTree = new qualenix.XMLTree();
            this.xqEdit = new qualenix.XMLEdit();
            this.resultEdit = new qualenix.XMLEdit();
            this.toolStrip1.SuspendLayout();
            this.splitTree.Panel1.SuspendLayout();
            this.splitTree.Panel2.SuspendLayout();
            this.splitTree.SuspendLayout();
            this.splitQuery.Panel1.SuspendLayout();
            this.splitQuery.Panel2.SuspendLayout();
            this.splitQuery.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tbRun, this.lbSource });
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // tbRun
            // 
            this.tbRun.Name = "tbRun";
            this.tbRun.Text = "Выполнить (F5)";
            this.tbRun.Click += new System.EventHandler(this.tbRun_Click);
            // 
            // lbSource
            // 
            this.lbSource.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.lbSource.Name = "lbSource";
            // 
            // splitTree
            // 
            this.splitTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitTree.Name = "splitTree";
            this.splitTree.Panel1.Controls.Add(this.xmlTree);
            this.splitTree.Panel2.Controls.Add(this.splitQuery);
            this.splitTree.Size = new System.Drawing.Size(604, 380);
            this.splitTree.SplitterDistance = 180;
            this.splitTree.TabIndex = 1;
            // 
            // splitQuery
            // 
            this.splitQuery.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitQuery.Name = "splitQuery";
            this.splitQuery.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitQuery.Panel1.Controls.Add(this.xqEdit);
            this.splitQuery.Panel2.Controls.Add(this.resultEdit);
            this.splitQuery.Size = new System.Drawing.Size(420, 380);
            this.splitQuery.SplitterDistance = 190;
            this.splitQuery.TabIndex = 0;
            // 
            // xmlTree
            // 
            this.xmlTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlTree.Name = "xmlTree";
            this.xmlTree.TabIndex = 0;
            // 
            // xqEdit
            // 
            this.xqEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xqEdit.Name = "xqEdit";
            this.xqEdit.TabIndex = 0;
            this.xqEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.xqEdit_KeyDown);
            // 
            // resultEdit
            // 
            this.resultEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultEdit.Name = "resultEdit";
            this.resultEdit.TabIndex = 0;
            // 
            // XQExplorer
            // 
            this.Controls.Add(this.splitTree);
            this.Controls.Add(this.toolStrip1);
            this.Name = "XQExplorer";
            this.Size = new System.Drawing.Size(604, 405);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitTree.Panel1.ResumeLayout(false);
            this.splitTree.Panel2.ResumeLayout(false);
            this.splitTree.ResumeLayout(false);
            this.splitQuery.Panel1.ResumeLayout(false);
            this.splitQuery.Panel2.ResumeLayout(false);
            this.splitQuery.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
