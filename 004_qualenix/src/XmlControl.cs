/*
 * Shows XML text in an XMLEdit editor that sits under a toolbar with a search button. The text
 * comes from an item on Init, from a file through LoadFile, or from the XML property. Every
 * assignment through XML also stores the text as the saved snapshot, so Save_Enabled turns on only
 * once the editor text differs from that snapshot. Key releases in the editor refresh the
 * controls, so the save state follows typing. Save writes the editor text back to FileName when
 * one is set, takes a new snapshot, and then runs the base save.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// Просмотр и редактирование XML: of an item (shown as it is), of a text (XML property) or of a
    /// file (LoadFile, written back by Save).
    /// </summary>
    public class XmlControl : ViewControl
    {
        private XMLEdit xmlEdit;
        private ToolStrip toolStrip1;
        private ToolStripButton tbSearch;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The text as it was loaded or last saved; a different editor text is a change.
        /// </summary>
        private string _saved_text = string.Empty;

        public XmlControl()
        {
            InitializeComponent();
        }

        public XmlControl(Control parent, Item item)
            : this()
        {
            Init(parent, item);
        }

        protected override void Init(Control parent, Item runable)
        {
            base.Init(parent, runable);
            // A null item leaves the editor empty. Otherwise the item's XML goes through the XML
            // setter, so the loaded text already counts as saved.
            if (runable != null)
                XML = runable.XML;
        }

        #region Properties
        /// <summary>
        /// Текст XML в редакторе
        /// </summary>
        public string XML
        {
            get { return xmlEdit.Text; }
            set
            {
                // Null becomes an empty string, and the editor and snapshot get the same value, so
                // Save_Enabled is false right after any assignment until the user edits.
                xmlEdit.Text = _saved_text = value ?? string.Empty;
                SetControls();
            }
        }

        public override string ControlType
        {
            get { return "XML"; }
        }

        public override int ImageIndex
        {
            get { return Images.GetImageIndex(Icons.XML); }
        }

        public override bool Save_Enabled
        {
            // Compares string values, so typing a change and then undoing it returns the control
            // to the unchanged state.
            get { return Save_Visible && xmlEdit.Text != _saved_text; }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Загрузка файла в редактор
        /// </summary>
        public override void LoadFile(string fileName)
        {
            base.LoadFile(fileName);
            Text = Path.GetFileName(fileName);
            // The file's text goes through the XML setter, so a freshly loaded file counts as
            // unchanged.
            XML = System.IO.File.ReadAllText(fileName);
        }

        /// <summary>
        /// Сохранение текста в загруженный файл
        /// </summary>
        public override void Save()
        {
            // With no file name nothing is written and the snapshot is kept, so the change state
            // stays as it was.
            if (!string.IsNullOrEmpty(FileName))
            {
                System.IO.File.WriteAllText(FileName, xmlEdit.Text);
                // The snapshot is taken only after the write returns. If WriteAllText throws, the
                // text still counts as changed.
                _saved_text = xmlEdit.Text;
            }
            base.Save();
        }

        #endregion

        #region Events
        private void tbSearch_Click(object sender, EventArgs e)
        {
            xmlEdit.Search();
        }

        private void xmlEdit_KeyUp(object sender, KeyEventArgs e)
        {
            SetControls();
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            // Returns early on a repeated call, so components is not disposed twice.
            if (IsDisposed) return;
            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            this.xmlEdit = new qualenix.XMLEdit();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbSearch = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // xmlEdit
            // 
            this.xmlEdit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xmlEdit.Name = "xmlEdit";
            this.xmlEdit.TabIndex = 1;
            this.xmlEdit.KeyUp += new System.Windows.Forms.KeyEventHandler(this.xmlEdit_KeyUp);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tbSearch });
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // tbSearch
            // 
            this.tbSearch.Name = "tbSearch";
            this.tbSearch.Text = "Найти";
            this.tbSearch.Click += new System.EventHandler(this.tbSearch_Click);
            // 
            // XmlControl
            // 
            this.Controls.Add(this.xmlEdit);
            this.Controls.Add(this.toolStrip1);
            this.Name = "XmlControl";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
