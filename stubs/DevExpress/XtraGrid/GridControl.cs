// Stand-in for the DevExpress WinForms grid (DevExpress.XtraGrid), written from the way 004/005 call it.
// The grid hosts a DataGridView bound to its DataSource; the main view decides which columns it shows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    /// <summary>Grid control: a UserControl with a docked DataGridView that shows the rows of its DataSource.</summary>
    public class GridControl : UserControl, ISupportInitialize, ISupportLookAndFeel
    {
        public const int InvalidRowHandle = int.MinValue;

        internal readonly DataGridView Grid;
        private object dataSource;
        private BaseView mainView;
        private int updateCount;

        public GridControl()
        {
            Grid = new SelectionGrid
            {
                Dock = DockStyle.Fill,
                AutoGenerateColumns = false,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                RowHeadersWidth = 24,
                BackgroundColor = System.Drawing.SystemColors.Window,
            };
            Controls.Add(Grid);
            LookAndFeel = new UserLookAndFeel(this);
            EmbeddedNavigator = new GridEmbeddedNavigator();
            ViewCollection = new ViewRepositoryCollection(this);
            RepositoryItems = new RepositoryItemCollection();
            // The control's own mouse, key and drag events come from the hosted grid.
            Grid.DoubleClick += (s, e) => OnDoubleClick(e);
            Grid.Click += (s, e) => OnClick(e);
            Grid.MouseClick += (s, e) => OnMouseClick(e);
            Grid.KeyDown += (s, e) => OnKeyDown(e);
            Grid.KeyPress += (s, e) => OnKeyPress(e);
            Grid.DragOver += (s, e) => OnDragOver(e);
            Grid.DragDrop += (s, e) => OnDragDrop(e);
            Grid.DragEnter += (s, e) => OnDragEnter(e);
            Grid.EditingControlShowing += (s, e) =>
            {
                e.Control.KeyDown -= OnEditorKeyDown;
                e.Control.KeyDown += OnEditorKeyDown;
                e.Control.LostFocus -= OnEditorLostFocus;
                e.Control.LostFocus += OnEditorLostFocus;
            };
            Grid.DataError += (s, e) => e.ThrowException = false;
        }

        private void OnEditorKeyDown(object sender, KeyEventArgs e)
        {
            EditorKeyDown?.Invoke(this, e);
        }

        public event KeyEventHandler EditorKeyDown;

        /// <summary>An edit ends when the focus leaves the grid, so what takes the focus (a form's Save) finds the cell's
        /// value in its row (Mono's DataGridView ends it only when its form makes another control the active one).</summary>
        private void OnEditorLostFocus(object sender, EventArgs e)
        {
            if (Grid.IsCurrentCellInEditMode && !Grid.ContainsFocus)
                Grid.EndEdit();
        }

        public UserLookAndFeel LookAndFeel { get; private set; }

        public GridEmbeddedNavigator EmbeddedNavigator { get; private set; }

        public ViewRepositoryCollection ViewCollection { get; private set; }

        public RepositoryItemCollection RepositoryItems { get; private set; }

        [DefaultValue(null)]
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                Grid.DataSource = null;
                if (mainView != null)
                    mainView.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView == value)
                    return;
                mainView = value;
                if (mainView != null)
                {
                    mainView.GridControl = this;
                    ViewCollection.Include(mainView);
                }
            }
        }

        /// <summary>The view that has focus; the stand-in shows only its main view.</summary>
        public BaseView FocusedView { get { return mainView; } }

        public override bool AllowDrop
        {
            get { return base.AllowDrop; }
            set { base.AllowDrop = value; Grid.AllowDrop = value; }
        }

        public override ContextMenuStrip ContextMenuStrip
        {
            get { return base.ContextMenuStrip; }
            set { base.ContextMenuStrip = value; Grid.ContextMenuStrip = value; }
        }

        internal bool IsUpdateLocked { get { return updateCount > 0; } }

        public void BeginUpdate() { updateCount++; }

        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0 && mainView != null)
                mainView.RefreshData();
        }

        /// <summary>Binds the view to the data source now, not on the first paint.</summary>
        public void ForceInitialize()
        {
            if (mainView != null)
                mainView.Bind();
        }

        public void RefreshDataSource()
        {
            if (mainView != null)
                mainView.RefreshData();
        }

        void ISupportInitialize.BeginInit() { updateCount++; }

        void ISupportInitialize.EndInit() { EndUpdate(); }
    }

    /// <summary>The hosted DataGridView, keeping its selection as the grid does: ctrl+click adds or drops a row,
    /// shift+click selects the rows from the focused one to it, and a right click on a selected row changes nothing
    /// (Mono's bound DataGridView selects only the new current row whenever a click moves it).</summary>
    internal class SelectionGrid : DataGridView
    {
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int row = HitTest(e.X, e.Y).RowIndex, anchor = CurrentCellAddress.Y;
            bool control = (ModifierKeys & Keys.Control) != 0, shift = (ModifierKeys & Keys.Shift) != 0;
            if (row >= 0 && e.Button == MouseButtons.Right && Rows[row].Selected)
                return;
            if (row < 0 || !MultiSelect || !control && !shift)
            {
                base.OnMouseDown(e);
                return;
            }
            var chosen = new List<int>();
            if (control)
                foreach (DataGridViewRow r in SelectedRows)
                    chosen.Add(r.Index);
            if (shift && anchor >= 0)
                for (int i = Math.Min(anchor, row); i <= Math.Max(anchor, row); i++)
                    chosen.Add(i);
            else if (!chosen.Remove(row))
                chosen.Add(row);
            base.OnMouseDown(e);
            foreach (DataGridViewRow r in Rows)
                r.Selected = chosen.Contains(r.Index);
        }

        /// <summary>A cell is edited only while the grid has the keyboard: Mono begins an edit, which takes the focus,
        /// whenever the current cell is set, also when the rows are read again.</summary>
        public override bool BeginEdit(bool selectAll)
        {
            return ContainsFocus && base.BeginEdit(selectAll);
        }

        /// <summary>Escape cancels an edit and leaves the grid the keyboard, as Tab and Enter do (Mono's cancel takes the
        /// editor away with the focus, so the keys and clicks after it began no edit).</summary>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            bool editing = IsCurrentCellInEditMode;
            bool processed = base.ProcessDataGridViewKey(e);
            if (editing && e.KeyCode == Keys.Escape)
                Focus();
            return processed;
        }
    }

    /// <summary>The record navigator below the grid; the stand-in keeps its format only.</summary>
    public class GridEmbeddedNavigator
    {
        public string TextStringFormat { get; set; }
    }

    /// <summary>The views a grid owns (designer code adds its main view).</summary>
    public class ViewRepositoryCollection : IEnumerable
    {
        private readonly GridControl owner;
        private readonly List<BaseView> views = new List<BaseView>();

        internal ViewRepositoryCollection(GridControl owner) { this.owner = owner; }

        internal void Include(BaseView view)
        {
            if (!views.Contains(view))
                views.Add(view);
        }

        public void AddRange(BaseView[] items)
        {
            foreach (BaseView view in items)
            {
                Include(view);
                view.GridControl = owner;
            }
        }

        public int Count { get { return views.Count; } }

        public BaseView this[int index] { get { return views[index]; } }

        public IEnumerator GetEnumerator() { return views.GetEnumerator(); }
    }

    /// <summary>A summary (count, sum ...) shown in a footer or a group row.</summary>
    public class GridSummaryItem
    {
        public GridSummaryItem() { }

        public GridSummaryItem(DevExpress.Data.SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            SummaryType = summaryType;
            FieldName = fieldName;
            DisplayFormat = displayFormat;
        }

        public DevExpress.Data.SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }

        public void SetSummary(DevExpress.Data.SummaryItemType summaryType, string displayFormat)
        {
            SummaryType = summaryType;
            DisplayFormat = displayFormat;
        }
    }

    public class GridGroupSummaryItem : GridSummaryItem
    {
        public GridGroupSummaryItem() { }

        public GridGroupSummaryItem(DevExpress.Data.SummaryItemType summaryType, string fieldName, GridColumn showInGroupColumnFooter, string displayFormat)
            : base(summaryType, fieldName, displayFormat)
        {
            ShowInGroupColumnFooter = showInGroupColumnFooter;
        }

        public GridColumn ShowInGroupColumnFooter { get; set; }
    }

    /// <summary>A column's footer summary.</summary>
    public class GridColumnSummaryItem : GridSummaryItem
    {
    }

    public class GridGroupSummaryItemCollection : CollectionBase
    {
        public void AddRange(GridSummaryItem[] items)
        {
            foreach (GridSummaryItem item in items)
                List.Add(item);
        }

        public GridSummaryItem this[int index] { get { return (GridSummaryItem)List[index]; } }
    }
}
