// Stand-in for the DevExpress WinForms grid views (DevExpress.XtraGrid.Views.Base), written from the way 004/005 call them.
// A view shows the data source of its GridControl through the control's DataGridView: one grid column per
// visible view column; a row handle is the row's index in the data source.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>The base of all views of a grid control.</summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl gridControl;

        public GridControl GridControl
        {
            get { return gridControl; }
            set
            {
                if (gridControl == value)
                    return;
                gridControl = value;
                if (gridControl != null)
                {
                    if (gridControl.MainView != this)
                        gridControl.MainView = this;
                    OnGridControlAttached();
                }
            }
        }

        public string Name { get; set; }

        public object Tag { get; set; }

        /// <summary>Rows shown (the data source's rows that pass the filter).</summary>
        public abstract int DataRowCount { get; }

        /// <summary>The in-place editor while a cell is being edited, else null.</summary>
        public Control ActiveEditor
        {
            get { return gridControl != null ? gridControl.Grid.EditingControl : null; }
        }

        protected abstract void OnGridControlAttached();

        internal abstract void OnDataSourceChanged();

        internal abstract void Bind();

        public abstract void RefreshData();

        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A view with columns over the rows of the data source.</summary>
    public abstract class ColumnView : BaseView
    {
        private readonly Regex filterPattern = new Regex(@"^\s*\[(?<field>[^\]]+)\]\s*=\s*'(?<value>.*)'\s*$");
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private int updateCount;
        private bool columnsDirty;
        private bool syncing;
        private string activeFilterString = string.Empty;
        private readonly HashSet<int> hiddenRows = new HashSet<int>();

        protected ColumnView()
        {
            Columns = new GridColumnCollection(this);
            ActiveFilter = new ViewFilter(this);
            DataController = new ViewDataController();
        }

        public GridColumnCollection Columns { get; private set; }

        public ViewFilter ActiveFilter { get; private set; }

        public ViewDataController DataController { get; private set; }

        public object DataSource { get { return GridControl != null ? GridControl.DataSource : null; } }

        public string ViewCaption { get; set; }

        public string FindFilterText { get; set; }

        /// <summary>A filter string "[field] = 'value'" (several joined with " AND "); empty shows all rows.</summary>
        public string ActiveFilterString
        {
            get { return activeFilterString; }
            set
            {
                activeFilterString = value ?? string.Empty;
                if (activeFilterString.Length == 0)
                    ActiveFilter.ClearSilently();
                ApplyFilter();
                OnColumnFilterChanged();
            }
        }

        public event EventHandler ColumnFilterChanged;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event DevExpress.Data.SelectionChangedEventHandler SelectionChanged;
        public event EventHandler Click;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseWheel;

        internal DataGridView Grid { get { return GridControl != null ? GridControl.Grid : null; } }

        internal IList List
        {
            get { return DataSource != null ? ListBindingHelper.GetList(DataSource) as IList : null; }
        }

        internal PropertyDescriptor FindProperty(string fieldName)
        {
            if (DataSource == null || string.IsNullOrEmpty(fieldName))
                return null;
            return ListBindingHelper.GetListItemProperties(DataSource).Find(fieldName, false);
        }

        #region Binding and grid columns

        protected override void OnGridControlAttached()
        {
            DataGridView grid = Grid;
            grid.CurrentCellChanged += (s, e) => { if (!syncing) UpdateFocusedRow(); };
            grid.SelectionChanged += (s, e) =>
            {
                if (!syncing && SelectionChanged != null)
                    SelectionChanged(this, new DevExpress.Data.SelectionChangedEventArgs());
            };
            grid.Click += (s, e) => Click?.Invoke(this, e);
            grid.KeyDown += (s, e) => KeyDown?.Invoke(this, e);
            grid.KeyUp += (s, e) => KeyUp?.Invoke(this, e);
            grid.MouseDown += (s, e) => MouseDown?.Invoke(this, e);
            grid.MouseUp += (s, e) => OnGridMouseUp(e);
            grid.MouseWheel += (s, e) => MouseWheel?.Invoke(this, e);
            grid.DataBindingComplete += (s, e) => { ApplyFilter(); UpdateFocusedRow(); };
            grid.CellValueChanged += (s, e) => OnGridCellValueChanged(e);
            ApplyOptions();
            if (DataSource != null)
                Bind();
        }

        protected virtual void OnGridMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, e);
        }

        protected virtual void OnGridCellValueChanged(DataGridViewCellEventArgs e) { }

        internal override void OnDataSourceChanged()
        {
            hiddenRows.Clear();
            if (DataSource == null)
            {
                if (Grid != null)
                    Grid.DataSource = null;
                UpdateFocusedRow();
                return;
            }
            Bind();
        }

        internal override void Bind()
        {
            DataGridView grid = Grid;
            if (grid == null || DataSource == null)
                return;
            if (Columns.Count == 0)
                PopulateColumns();
            if (grid.BindingContext == null)
                grid.BindingContext = new BindingContext();
            if (grid.DataSource != DataSource)
            {
                syncing = true;
                try
                {
                    SyncGridColumns();
                    grid.DataSource = DataSource;
                }
                finally { syncing = false; }
                ApplyFilter();
                UpdateFocusedRow();
            }
        }

        /// <summary>Makes one column for each property of the data source's rows (replacing the columns there were).</summary>
        public void PopulateColumns()
        {
            BeginUpdate();
            try
            {
                Columns.Clear();
                if (DataSource == null)
                    return;
                int index = 0;
                foreach (PropertyDescriptor pd in ListBindingHelper.GetListItemProperties(DataSource))
                {
                    var column = CreateColumn();
                    column.FieldName = pd.Name;
                    column.Caption = pd.DisplayName;
                    column.Name = "col" + pd.Name;
                    Columns.Add(column);
                    if (pd.IsBrowsable)
                        column.VisibleIndex = index++;
                }
            }
            finally { EndUpdate(); }
        }

        protected virtual GridColumn CreateColumn() { return new GridColumn(); }

        internal void OnColumnsChanged() { SyncColumnsSoon(); }

        internal void OnColumnChanged(GridColumn column) { SyncColumnsSoon(); }

        /// <summary>A column shown again goes after the visible ones.</summary>
        internal void OnColumnVisibleChanged(GridColumn column)
        {
            if (column.Visible)
                column.RawVisibleIndex = VisibleColumnList().Count(c => c != column);
        }

        private void SyncColumnsSoon()
        {
            if (updateCount > 0 || (GridControl != null && GridControl.IsUpdateLocked))
            {
                columnsDirty = true;
                return;
            }
            SyncGridColumns();
        }

        internal List<GridColumn> VisibleColumnList()
        {
            return Columns.Items.Where(c => c.Visible).OrderBy(c => c.RawVisibleIndex).ToList();
        }

        /// <summary>Rebuilds the DataGridView's columns from the visible view columns.</summary>
        internal void SyncGridColumns()
        {
            columnsDirty = false;
            DataGridView grid = Grid;
            if (grid == null)
                return;
            bool wasSyncing = syncing;
            syncing = true;
            try
            {
                int row = focusedRowHandle;
                grid.Columns.Clear();
                foreach (GridColumn column in VisibleColumnList())
                {
                    DataGridViewColumn gc = column.ColumnEdit is RepositoryItemCheckEdit
                        ? (DataGridViewColumn)new DataGridViewCheckBoxColumn()
                        : new DataGridViewTextBoxColumn();
                    gc.DataPropertyName = column.FieldName;
                    gc.Name = column.FieldName;
                    gc.HeaderText = column.Caption;
                    gc.Width = Math.Max(column.Width, 5);
                    gc.ReadOnly = !IsEditable || column.ReadOnly;
                    gc.SortMode = DataGridViewColumnSortMode.NotSortable;
                    gc.Frozen = column.Fixed == FixedStyle.Left;
                    gc.Tag = column;
                    if (column.AppearanceCell.Options.UseBackColor)
                        gc.DefaultCellStyle.BackColor = column.AppearanceCell.BackColor;
                    if (column.AppearanceCell.Options.UseForeColor)
                        gc.DefaultCellStyle.ForeColor = column.AppearanceCell.ForeColor;
                    if (column.AppearanceCell.Options.UseFont)
                        gc.DefaultCellStyle.Font = column.AppearanceCell.Font;
                    grid.Columns.Add(gc);
                }
                if (row >= 0 && row < grid.Rows.Count && grid.Columns.Count > 0 && grid.Rows[row].Visible)
                    grid.CurrentCell = grid.Rows[row].Cells[FirstDisplayedColumnIndex(grid)];
            }
            finally { syncing = wasSyncing; }
            ApplyFilter();
        }

        private static int FirstDisplayedColumnIndex(DataGridView grid)
        {
            DataGridViewColumn first = grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
            return first != null ? first.Index : 0;
        }

        protected abstract bool IsEditable { get; }

        protected abstract void ApplyOptions();

        internal void OptionsChanged()
        {
            if (Grid == null)
                return;
            ApplyOptions();
            SyncColumnsSoon();
        }

        public void BeginUpdate() { updateCount++; }

        public void EndUpdate()
        {
            if (updateCount > 0 && --updateCount == 0 && columnsDirty)
                SyncGridColumns();
        }

        public void BeginDataUpdate() { BeginUpdate(); }

        public void EndDataUpdate()
        {
            EndUpdate();
            RefreshData();
        }

        public override void RefreshData()
        {
            if (Grid == null)
                return;
            if (columnsDirty && updateCount == 0)
                SyncGridColumns();
            var cm = DataSource != null && Grid.BindingContext != null && Grid.DataSource != null
                ? Grid.BindingContext[DataSource] as CurrencyManager : null;
            if (cm != null)
                cm.Refresh();
            ApplyFilter();
            Grid.Invalidate();
        }

        #endregion

        #region Rows, focus and selection

        public override int DataRowCount
        {
            get
            {
                IList list = List;
                return list == null ? 0 : list.Count - hiddenRows.Count(i => i < list.Count);
            }
        }

        public int RowCount { get { return DataRowCount; } }

        public bool IsValidRowHandle(int rowHandle)
        {
            IList list = List;
            return list != null && rowHandle >= 0 && rowHandle < list.Count && !hiddenRows.Contains(rowHandle);
        }

        public object GetRow(int rowHandle)
        {
            IList list = List;
            return list != null && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
        }

        public object GetFocusedRow() { return GetRow(FocusedRowHandle); }

        public int GetRowHandle(int dataSourceIndex) { return dataSourceIndex; }

        public int GetDataSourceRowIndex(int rowHandle) { return rowHandle; }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            object row = GetRow(rowHandle);
            PropertyDescriptor pd = column != null ? FindProperty(column.FieldName) : null;
            return row != null && pd != null ? pd.GetValue(row) : null;
        }

        /// <summary>The focused cell's value.</summary>
        public object FocusedValue { get { return GetRowCellValue(FocusedRowHandle, FocusedColumn); } }

        public int FocusedRowHandle
        {
            get { return focusedRowHandle; }
            set
            {
                DataGridView grid = Grid;
                if (grid != null && value >= 0 && value < grid.Rows.Count && grid.Columns.Count > 0)
                {
                    if (!grid.Rows[value].Visible)
                        return;
                    int col = grid.CurrentCell != null ? grid.CurrentCell.ColumnIndex : FirstDisplayedColumnIndex(grid);
                    grid.CurrentCell = grid.Rows[value].Cells[col];
                }
                SetFocusedRow(IsValidRowHandle(value) ? value : GridControl.InvalidRowHandle);
            }
        }

        private void UpdateFocusedRow()
        {
            DataGridView grid = Grid;
            if (grid == null)
                return;
            if (grid.CurrentCell != null)
                SetFocusedRow(grid.CurrentCell.RowIndex);
            else if (!IsValidRowHandle(focusedRowHandle))
                SetFocusedRow(FirstVisibleRow());
        }

        private int FirstVisibleRow()
        {
            IList list = List;
            if (list == null)
                return GridControl.InvalidRowHandle;
            for (int i = 0; i < list.Count; i++)
                if (!hiddenRows.Contains(i))
                    return i;
            return GridControl.InvalidRowHandle;
        }

        private void SetFocusedRow(int rowHandle)
        {
            if (focusedRowHandle == rowHandle)
                return;
            int previous = focusedRowHandle;
            focusedRowHandle = rowHandle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, rowHandle));
        }

        public GridColumn FocusedColumn
        {
            get
            {
                DataGridView grid = Grid;
                if (grid != null && grid.CurrentCell != null)
                    return grid.Columns[grid.CurrentCell.ColumnIndex].Tag as GridColumn;
                List<GridColumn> visible = VisibleColumnList();
                return visible.Count > 0 ? visible[0] : null;
            }
            set
            {
                DataGridView grid = Grid;
                if (grid == null || value == null || !grid.Columns.Contains(value.FieldName))
                    return;
                int row = grid.CurrentCell != null ? grid.CurrentCell.RowIndex : focusedRowHandle;
                if (row >= 0 && row < grid.Rows.Count && grid.Rows[row].Visible)
                    grid.CurrentCell = grid.Rows[row].Cells[grid.Columns[value.FieldName].Index];
            }
        }

        public void MoveFirst() { FocusedRowHandle = FirstVisibleRow(); }

        public void MoveNext() { MoveBy(1); }

        public void MovePrev() { MoveBy(-1); }

        private void MoveBy(int step)
        {
            IList list = List;
            if (list == null)
                return;
            for (int i = focusedRowHandle + step; i >= 0 && i < list.Count; i += step)
                if (!hiddenRows.Contains(i))
                {
                    FocusedRowHandle = i;
                    return;
                }
        }

        public void MakeRowVisible(int rowHandle)
        {
            DataGridView grid = Grid;
            if (grid != null && rowHandle >= 0 && rowHandle < grid.Rows.Count && grid.Rows[rowHandle].Visible)
                grid.FirstDisplayedScrollingRowIndex = rowHandle;
        }

        public void SelectRow(int rowHandle)
        {
            DataGridView grid = Grid;
            if (grid != null && rowHandle >= 0 && rowHandle < grid.Rows.Count)
                grid.Rows[rowHandle].Selected = true;
        }

        public void ClearSelection()
        {
            if (Grid != null)
                Grid.ClearSelection();
        }

        public void SelectAll()
        {
            if (Grid != null)
                Grid.SelectAll();
        }

        public int[] GetSelectedRows()
        {
            DataGridView grid = Grid;
            if (grid == null)
                return new int[0];
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        public int SelectedRowsCount { get { return Grid != null ? Grid.SelectedRows.Count : 0; } }

        /// <summary>Whether the user can edit cells (the view's options allow it).</summary>
        public bool Editable { get { return IsEditable; } }

        public void ShowEditor()
        {
            if (Grid != null && Grid.CurrentCell != null)
                Grid.BeginEdit(true);
        }

        /// <summary>Ends the cell edit, so the edited value reaches the data source.</summary>
        public void PostEditor()
        {
            if (Grid != null && Grid.IsCurrentCellInEditMode)
                Grid.EndEdit();
        }

        public bool Focus()
        {
            return Grid != null && Grid.Focus();
        }

        #endregion

        #region Filter

        public void ClearColumnsFilter()
        {
            ActiveFilter.Clear();
        }

        internal void OnColumnFilterChanged()
        {
            ColumnFilterChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Hides the rows that do not pass the column filters and the filter string.</summary>
        internal void ApplyFilter()
        {
            var conditions = new List<KeyValuePair<PropertyDescriptor, string>>();
            var filters = ActiveFilter.Cast<ViewColumnFilterInfo>().Select(f => f.Filter.FilterString).ToList();
            if (activeFilterString.Length > 0)
                filters.AddRange(Regex.Split(activeFilterString, @"\s+AND\s+", RegexOptions.IgnoreCase));
            foreach (string filter in filters)
            {
                Match m = filterPattern.Match(filter);
                PropertyDescriptor pd = m.Success ? FindProperty(m.Groups["field"].Value) : null;
                if (pd != null)
                    conditions.Add(new KeyValuePair<PropertyDescriptor, string>(pd, m.Groups["value"].Value.Replace("''", "'")));
            }
            hiddenRows.Clear();
            IList list = List;
            if (list != null)
                for (int i = 0; i < list.Count; i++)
                    foreach (var c in conditions)
                        if (Convert.ToString(c.Key.GetValue(list[i])) != c.Value)
                        {
                            hiddenRows.Add(i);
                            break;
                        }
            DataGridView grid = Grid;
            if (grid == null || grid.Rows.Count == 0)
                return;
            bool wasSyncing = syncing;
            syncing = true;
            try
            {
                DataGridViewCell current = grid.CurrentCell;
                if (current != null && hiddenRows.Contains(current.RowIndex))
                    grid.CurrentCell = null;
                var cm = grid.BindingContext != null && DataSource != null ? grid.BindingContext[DataSource] as CurrencyManager : null;
                if (cm != null)
                    cm.SuspendBinding();
                try
                {
                    foreach (DataGridViewRow row in grid.Rows)
                        row.Visible = !hiddenRows.Contains(row.Index);
                }
                finally
                {
                    if (cm != null)
                        cm.ResumeBinding();
                }
            }
            catch (InvalidOperationException)
            {
            }
            finally { syncing = wasSyncing; }
            UpdateFocusedRow();
        }

        #endregion
    }

    /// <summary>The view's current-row settings.</summary>
    public class ViewDataController
    {
        public bool AllowCurrentControllerRow { get; set; }
    }

    /// <summary>A filter on one column.</summary>
    public class ViewColumnFilterInfo
    {
        public ViewColumnFilterInfo(GridColumn column, ColumnFilterInfo filter)
        {
            Column = column;
            Filter = filter;
        }

        public GridColumn Column { get; private set; }

        public ColumnFilterInfo Filter { get; private set; }
    }

    /// <summary>The column filters a view applies; each change filters the rows again.</summary>
    public class ViewFilter : IEnumerable
    {
        private readonly ColumnView view;
        private readonly List<ViewColumnFilterInfo> items = new List<ViewColumnFilterInfo>();

        internal ViewFilter(ColumnView view) { this.view = view; }

        public int Count { get { return items.Count; } }

        public ViewColumnFilterInfo this[int index] { get { return items[index]; } }

        public void Add(ViewColumnFilterInfo filter)
        {
            items.Add(filter);
            Changed();
        }

        public void Remove(GridColumn column)
        {
            if (items.RemoveAll(f => f.Column == column) > 0)
                Changed();
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            Changed();
        }

        public void Clear()
        {
            if (items.Count == 0)
                return;
            items.Clear();
            Changed();
        }

        internal void ClearSilently() { items.Clear(); }

        private void Changed()
        {
            view.ApplyFilter();
            view.OnColumnFilterChanged();
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
