/*
 * Sits under a grid and follows one grid view: it shows the view's row count, toggles its multiple
 * selection and offers a choice of where row details go, raising events for the host to act on.
 * Setting GridControl makes its main view the current view. The toolbar subscribes to the current
 * view's filter changes to keep the count current, and unsubscribes when the view changes or on
 * dispose. LoadSettings and SaveSettings keep each column's width, visibility and position, plus
 * the details mode and sizes, under a key taken from SettingsName, the context item's id or the
 * view's name.
 */
using System;
using System.Windows.Forms;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace qualenix
{
    /// <summary>
    /// Панель грида: the row count, multiple selection, where the details of a row are shown, and
    /// the columns' layout of the grid's view kept in the user's settings (INI grid\&lt;name&gt;).
    /// </summary>
    public class GridToolBar : QualenixControl
    {
        public delegate void DetailsEvent(DetailMode mode);

        /// <summary>
        /// INI section for the toolbar's own values, beside one COLUMN_ section per column.
        /// </summary>
        private const string TOOLBAR_SECTION = "TOOLBAR";

        private ToolStrip toolStrip1;
        private ToolStripLabel lbCount;
        private ToolStripButton tbCheck;
        private ToolStripDropDownButton tbDetails;
        private ToolStripMenuItem miDetailNone;
        private ToolStripMenuItem miDetailBottom;
        private ToolStripMenuItem miDetailRight;
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraGrid.GridControl _grid_control;
        private GridView _current_view;
        /// <summary>
        /// Starts as None to match the menu item the designer checks.
        /// </summary>
        private DetailMode _detail_mode = DetailMode.None;

        /// <summary>
        /// Режим показа деталей сменился
        /// </summary>
        public event DetailsEvent OnDetailsChanged;

        /// <summary>
        /// Нажата кнопка множественного выбора
        /// </summary>
        public event SimpleEvent OnCheckClick;

        /// <summary>
        /// Настройки вида загружены
        /// </summary>
        public event SimpleEvent AfterLoadSettings;

        public GridToolBar()
        {
            InitializeComponent();
            toolStrip1.ImageList = Images.ImageList;
            tbCheck.ImageIndex = Images.GetImageIndex(Icons.Multiple);
        }

        #region Properties
        /// <summary>
        /// Грид панели; its main view becomes the current view.
        /// </summary>
        public DevExpress.XtraGrid.GridControl GridControl
        {
            get { return _grid_control; }
            set
            {
                // Setting the same grid again does nothing, so the current view is kept.
                if (_grid_control == value) return;
                _grid_control = value;
                // A null grid keeps the current view; ClearAndDispose clears both.
                if (_grid_control != null)
                    CurrentView = _grid_control.MainView as GridView;
                SetControls();
            }
        }

        public GridView CurrentView
        {
            get { return _current_view; }
            set
            {
                if (_current_view == value) return;
                // The handler moves to the new view, so only the current view's filter changes
                // update the count.
                if (_current_view != null)
                    _current_view.ColumnFilterChanged -= CurrentView_ColumnFilterChanged;
                _current_view = value;
                if (_current_view != null)
                    _current_view.ColumnFilterChanged += CurrentView_ColumnFilterChanged;
                SetControls();
            }
        }

        public DetailMode DetailMode
        {
            get { return _detail_mode; }
            set
            {
                // Only the menu checks follow here; OnDetailsChanged is raised by the menu click,
                // not by this setter.
                _detail_mode = value;
                miDetailNone.Checked = value == DetailMode.None;
                miDetailBottom.Checked = value == DetailMode.Bottom;
                miDetailRight.Checked = value == DetailMode.Right;
            }
        }

        /// <summary>
        /// Stored and restored with the settings; this control does not use the two sizes itself.
        /// </summary>
        public int DetailsHeight { get; set; }

        public int DetailsWidth { get; set; }

        /// <summary>
        /// Элемент, для которого показан грид; names the settings when SettingsName is not set.
        /// </summary>
        public Item ToolBarContext { get; set; }

        /// <summary>
        /// Имя настроек вида
        /// </summary>
        public string SettingsName { get; set; }

        private string SettingsKey
        {
            get
            {
                // Order of precedence: an explicit name, then the context item's id, then the
                // view's name. For example, with no name set and a context item whose Id is A, the
                // key is A. Null means nothing is loaded or saved.
                if (!string.IsNullOrEmpty(SettingsName)) return SettingsName;
                if (ToolBarContext != null) return ToolBarContext.Id;
                if (_current_view != null && !string.IsNullOrEmpty(_current_view.Name)) return _current_view.Name;
                return null;
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Загрузка настроек вида: column order, width and visibility, and the details mode.
        /// </summary>
        public void LoadSettings(GridView view, string name)
        {
            // A null view or an empty name keeps the current one, so LoadSettings(null, null)
            // reloads under the existing key.
            if (view != null)
                CurrentView = view;
            if (!string.IsNullOrEmpty(name))
                SettingsName = name;
            string key = SettingsKey;
            if (_current_view != null && key != null)
                using (INI ini = new INI("grid", key))
                {
                    foreach (GridColumn col in _current_view.Columns)
                    {
                        string section = ColumnSection(col);
                        // Each stored value falls back to the column's current value when it is
                        // missing.
                        col.Width = ini.ReadInt(section, "Width", col.Width);
                        col.Visible = ini.ReadBool(section, "Visible", col.Visible);
                        // Only columns that stay visible after the line above take a stored index.
                        if (col.Visible)
                            col.VisibleIndex = ini.ReadInt(section, "Index", col.VisibleIndex);
                    }
                    // The stored integer is cast to DetailMode and goes through the setter, which
                    // updates the menu checks.
                    DetailMode = (DetailMode)ini.ReadInt(TOOLBAR_SECTION, "DetailMode", (int)DetailMode);
                    DetailsHeight = ini.ReadInt(TOOLBAR_SECTION, "DetailsHeight", DetailsHeight);
                    DetailsWidth = ini.ReadInt(TOOLBAR_SECTION, "DetailsWidth", DetailsWidth);
                }
            // Raised even when no view or key allowed anything to be read.
            if (AfterLoadSettings != null)
                AfterLoadSettings();
            SetControls();
        }

        /// <summary>
        /// Сохранение настроек вида
        /// </summary>
        public new void SaveSettings()
        {
            string key = SettingsKey;
            if (_current_view == null || key == null) return;
            using (INI ini = new INI("grid", key))
            {
                foreach (GridColumn col in _current_view.Columns)
                {
                    string section = ColumnSection(col);
                    ini.Write(section, "Width", col.Width);
                    ini.Write(section, "Visible", col.Visible);
                    // The index is written for hidden columns too; on load it is read back only
                    // for visible ones.
                    ini.Write(section, "Index", col.VisibleIndex);
                }
                ini.Write(TOOLBAR_SECTION, "DetailMode", (int)DetailMode);
                ini.Write(TOOLBAR_SECTION, "DetailsHeight", DetailsHeight);
                ini.Write(TOOLBAR_SECTION, "DetailsWidth", DetailsWidth);
            }
        }

        private static string ColumnSection(GridColumn col)
        {
            // Sections are named after the field, or after the column's name when it has no field.
            // Two columns with the same field name share one section.
            return "COLUMN_" + (string.IsNullOrEmpty(col.FieldName) ? col.Name : col.FieldName);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Скрыть панель
        /// </summary>
        public void HideBar()
        {
            Visible = false;
        }

        /// <summary>
        /// Очистка и освобождение панели
        /// </summary>
        public void ClearAndDispose()
        {
            // Clearing the view unsubscribes from its filter event before the control is released.
            GridControl = null;
            CurrentView = null;
            Services.Visual.ClearAndDispose(this);
        }

        /// <summary>
        /// Обновить панель after the grid's data changed
        /// </summary>
        public override void Reload()
        {
            SetControls();
        }

        protected override void SetControls()
        {
            // Guards calls made before the designer's controls exist.
            if (toolStrip1 == null) return;
            // For example, a view showing 12 rows after filtering gives "Записей: 12", and no view
            // gives 0.
            lbCount.Text = "Записей: " + (_current_view == null ? 0 : _current_view.RowCount);
            tbCheck.Enabled = _current_view != null;
            tbCheck.Checked = _current_view != null && _current_view.OptionsSelection.MultiSelect;
            base.SetControls();
        }
        #endregion

        #region Events
        private void CurrentView_ColumnFilterChanged(object sender, EventArgs e)
        {
            // Filtering changes the row count shown.
            SetControls();
        }

        private void tbCheck_Click(object sender, EventArgs e)
        {
            if (_current_view == null) return;
            // Flips the view's own option, and the button's checked state is then read back from
            // it in SetControls.
            _current_view.OptionsSelection.MultiSelect = !_current_view.OptionsSelection.MultiSelect;
            SetControls();
            if (OnCheckClick != null)
                OnCheckClick();
        }

        private void miDetail_Click(object sender, EventArgs e)
        {
            // The mode comes from the clicked item's Tag, stored as an int in InitializeComponent.
            DetailMode mode = (DetailMode)(int)((ToolStripItem)sender).Tag;
            // Choosing the mode already set raises nothing.
            if (mode == DetailMode) return;
            DetailMode = mode;
            if (OnDetailsChanged != null)
                OnDetailsChanged(mode);
        }
        #endregion

        #region Component Designer generated code
        protected override void Dispose(bool disposing)
        {
            if (IsDisposed) return;
            if (disposing)
            {
                OnDetailsChanged = null;
                OnCheckClick = null;
                AfterLoadSettings = null;
                // Detaches from the view so the view's event no longer refers to this toolbar.
                if (_current_view != null)
                    _current_view.ColumnFilterChanged -= CurrentView_ColumnFilterChanged;
            }
            base.Dispose(disposing);
            if (disposing && components != null)
                components.Dispose();
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.lbCount = new System.Windows.Forms.ToolStripLabel();
            this.tbCheck = new System.Windows.Forms.ToolStripButton();
            this.tbDetails = new System.Windows.Forms.ToolStripDropDownButton();
            this.miDetailNone = new System.Windows.Forms.ToolStripMenuItem();
            this.miDetailBottom = new System.Windows.Forms.ToolStripMenuItem();
            this.miDetailRight = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.lbCount, this.tbCheck, this.tbDetails });
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // lbCount
            // 
            this.lbCount.Name = "lbCount";
            // 
            // tbCheck
            // 
            this.tbCheck.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbCheck.Name = "tbCheck";
            this.tbCheck.Text = "Множественный выбор";
            this.tbCheck.Click += new System.EventHandler(this.tbCheck_Click);
            // 
            // tbDetails
            // 
            this.tbDetails.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { this.miDetailNone, this.miDetailBottom, this.miDetailRight });
            this.tbDetails.Name = "tbDetails";
            this.tbDetails.Text = "Детали";
            // 
            // miDetailNone
            // 
            this.miDetailNone.Checked = true;
            this.miDetailNone.Name = "miDetailNone";
            this.miDetailNone.Tag = (int)DetailMode.None;
            this.miDetailNone.Text = "Без деталей";
            this.miDetailNone.Click += new System.EventHandler(this.miDetail_Click);
            // 
            // miDetailBottom
            // 
            this.miDetailBottom.Name = "miDetailBottom";
            this.miDetailBottom.Tag = (int)DetailMode.Bottom;
            this.miDetailBottom.Text = "Детали снизу";
            this.miDetailBottom.Click += new System.EventHandler(this.miDetail_Click);
            // 
            // miDetailRight
            // 
            this.miDetailRight.Name = "miDetailRight";
            this.miDetailRight.Tag = (int)DetailMode.Right;
            this.miDetailRight.Text = "Детали справа";
            this.miDetailRight.Click += new System.EventHandler(this.miDetail_Click);
            // 
            // GridToolBar
            // 
            this.Controls.Add(this.toolStrip1);
            this.Name = "GridToolBar";
            this.Size = new System.Drawing.Size(576, 26);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
