/*
 * Shows a DataSet in a banded grid with a GridToolBar docked below it, and reports a double click
 * on a row as that row's element. A data set can be given directly or loaded from an XML file. In
 * the file case the control keeps the file's document for as long as the data set built from it is
 * shown. The previous document is disposed when a new file loads, and the last one when the
 * control is disposed.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.BandedGrid;

namespace qualenix
{
    /// <summary>
    /// Просмотр набора данных: a grid over a DataSet with its GridToolBar. A file (.oxd) is
    /// shown as the data set of its XML.
    /// </summary>
    public class DataViewControl : DataSetViewControl
    {
        public GridToolBar gridToolBar1;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private BandedGridView bandedGridView1;
        private ContextMenuStrip contextMenuStrip1;
        private System.ComponentModel.IContainer components;

        private DataSet _data_set;
        private xmlDocument _file_doc;

        /// <summary>
        /// Двойной щелчок по строке: the parameter is the row's element.
        /// </summary>
        public event Event OnRowDoubleClick;

        public DataViewControl()
        {
            InitializeComponent();
            // The toolbar needs the grid to take its main view, count rows and toggle multiple
            // selection.
            gridToolBar1.GridControl = gridControl1;
        }

        public DataViewControl(Control parent, Item item)
            : this()
        {
            Init(parent, item);
        }

        #region Properties
        /// <summary>
        /// Показываемый набор данных
        /// </summary>
        public DataSet DataSet
        {
            get { return _data_set; }
            set
            {
                _data_set = value;
                // An empty data set is reloaded before binding so the grid shows its rows; a null
                // one just clears the grid.
                if (value != null && value.Count == 0)
                    value.DataReload();
                gridControl1.DataSource = value;
                // Editing follows ReadOnly as it is at the moment the data set is set.
                bandedGridView1.OptionsBehavior.Editable = !ReadOnly;
                if (value != null && !string.IsNullOrEmpty(value.Name))
                    Text = value.Name;
                // Refreshes the toolbar's row count for the new data.
                gridToolBar1.Reload();
            }
        }

        /// <summary>
        /// Элемент выбранной строки
        /// </summary>
        public xmlElement FocusedElement
        {
            get
            {
                // A negative handle is not a data row, so null is returned.
                if (_data_set == null || bandedGridView1.FocusedRowHandle < 0)
                    return null;
                return bandedGridView1.GetRow(bandedGridView1.FocusedRowHandle) as xmlElement;
            }
        }

        protected override int SelectedRowCount
        {
            get { return bandedGridView1.SelectedRowsCount; }
        }

        public override string ControlType
        {
            get { return "Данные"; }
        }
        #endregion

        /// <summary>
        /// Загрузка набора данных из файла XML
        /// </summary>
        public override void LoadFile(string fileName)
        {
            base.LoadFile(fileName);
            xmlDocument doc = new xmlDocument();
            // A load that fails or gives no root disposes the new document and throws, leaving the
            // previous document and data set in place.
            if (!doc.Load(fileName) || doc.Root == null)
            {
                doc.Dispose();
                throw new QualenixException("Не удалось загрузить файл '" + fileName + "'");
            }
            // The old document is released only after the new one has loaded.
            if (_file_doc != null)
                _file_doc.Dispose();
            _file_doc = doc;
            DataSet = new DataSet(doc.Root) { Name = System.IO.Path.GetFileName(fileName) };
        }

        private void gridControl1_DoubleClick(object sender, EventArgs e)
        {
            xmlElement el = FocusedElement;
            if (el != null && OnRowDoubleClick != null)
                OnRowDoubleClick(this, el);
        }

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            // Subscribers are released so the control keeps no references to them.
            if (disposing)
                OnRowDoubleClick = null;
            base.Dispose(disposing);
            if (disposing)
            {
                if (_file_doc != null)
                {
                    _file_doc.Dispose();
                    _file_doc = null;
                }
                if (components != null)
                    components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.bandedGridView1 = new DevExpress.XtraGrid.Views.BandedGrid.BandedGridView();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.gridToolBar1 = new qualenix.GridToolBar();
            this.SuspendLayout();
            // 
            // gridControl1
            // 
            this.gridControl1.ContextMenuStrip = this.contextMenuStrip1;
            this.gridControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridControl1.MainView = this.bandedGridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.TabIndex = 0;
            this.gridControl1.DoubleClick += new System.EventHandler(this.gridControl1_DoubleClick);
            // 
            // bandedGridView1
            // 
            this.bandedGridView1.Name = "bandedGridView1";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            // 
            // gridToolBar1
            // 
            this.gridToolBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.gridToolBar1.Name = "gridToolBar1";
            this.gridToolBar1.Size = new System.Drawing.Size(604, 26);
            this.gridToolBar1.TabIndex = 1;
            // 
            // DataViewControl
            // 
            this.Controls.Add(this.gridControl1);
            this.Controls.Add(this.gridToolBar1);
            this.Name = "DataViewControl";
            this.ResumeLayout(false);
        }
        #endregion
    }
}
