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

        /// <summary>
        /// Both init calls do nothing in this stub, so changes made between them apply at once.
        /// DevExpress holds off updating the view until EndInit.
        /// </summary>
        void ISupportInitialize.BeginInit() { }

        void ISupportInitialize.EndInit() { }
    }

    /// <summary>A view with columns over the rows of the data source. The DataGridView is bound to the rows that pass
    /// the view's filter (a ViewRowList); a row handle stays the row's index in the data source.</summary>
    public abstract class ColumnView : BaseView
    {
        private readonly Regex filterPattern = new Regex(@"^\s*\[(?<field>[^\]]+)\]\s*=\s*'(?<value>.*)'\s*$");
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private int updateCount;
        private bool columnsDirty;
        private bool syncing;
        private string activeFilterString = string.Empty;
        private ViewRowList rows;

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

        /// <summary>
        /// FindFilterText is only stored, and the row filter never reads it, so it hides no rows.
        /// In DevExpress the find text narrows the rows shown.
        /// </summary>
        public string FindFilterText { get; set; }

        /// <summary>A filter string "[field] = 'value'" (several joined with " AND "); empty shows all rows.</summary>
        public string ActiveFilterString
        {
            // This returns only the text last set here. Column filters added through ActiveFilter
            // are not folded into it. In DevExpress this string reflects the whole active filter.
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
            grid.DataBindingComplete += (s, e) => { if (!syncing) RestoreFocus(); };
            grid.CellValueChanged += (s, e) => OnGridCellValueChanged(e);
            grid.CellFormatting += OnGridCellFormatting;
            ApplyOptions();
            if (DataSource != null)
                Bind();
        }

        protected virtual void OnGridMouseUp(MouseEventArgs e)
        {
            MouseUp?.Invoke(this, e);
        }

        protected virtual void OnGridCellValueChanged(DataGridViewCellEventArgs e) { }

        /// <summary>A cell shows its column editor's display text (CustomDisplayText handlers included), in the colours
        /// the view's handlers give it.</summary>
        private void OnGridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            var column = e.ColumnIndex >= 0 ? Grid.Columns[e.ColumnIndex].Tag as GridColumn : null;
            if (column == null || e.RowIndex < 0)
                return;
            object cellValue = e.Value;
            if (column.ColumnEdit != null && !(column.ColumnEdit is RepositoryItemCheckEdit))
            {
                try
                {
                    e.Value = column.ColumnEdit.GetDisplayText(e.Value);
                    e.FormattingApplied = true;
                }
                catch (Exception)
                {
                }
            }
            bool wasFormatting = formatting;
            formatting = true;
            try { OnCellFormatting(column, HandleOfGridRow(e.RowIndex), cellValue, e); }
            finally { formatting = wasFormatting; }
        }

        private bool formatting;
        private bool syncPosted;

        protected virtual void OnCellFormatting(GridColumn column, int rowHandle, object cellValue, DataGridViewCellFormattingEventArgs e) { }

        internal override void OnDataSourceChanged()
        {
            if (rows != null)
            {
                rows.Dispose();
                rows = null;
            }
            if (Grid != null)
                Grid.DataSource = null;
            if (DataSource == null)
            {
                SetFocusedRow(GridControl.InvalidRowHandle);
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
            if (rows != null && grid.DataSource == rows)
                return;
            if (rows == null)
                rows = new ViewRowList(this, DataSource);
            syncing = true;
            try
            {
                rows.Refilter(PassesFilter());
                SyncGridColumns();
                grid.DataSource = rows;
            }
            finally { syncing = false; }
            RestoreFocus();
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
            if (formatting)
            {
                // A handler changed a column while a cell was being formatted: the columns are rebuilt afterwards.
                columnsDirty = true;
                if (!syncPosted && Grid.IsHandleCreated)
                {
                    syncPosted = true;
                    Grid.BeginInvoke(new Action(() =>
                    {
                        syncPosted = false;
                        if (columnsDirty && updateCount == 0)
                            SyncGridColumns();
                    }));
                }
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
                    // Every grid column is made non-sortable, so clicking a header never sorts the
                    // rows. In DevExpress a header click sorts the view by that column.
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
            }
            finally { syncing = wasSyncing; }
            RestoreFocus();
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

        /// <summary>Reads the data source's rows again.</summary>
        public override void RefreshData()
        {
            if (Grid == null)
                return;
            if (columnsDirty && updateCount == 0)
                SyncGridColumns();
            ApplyFilter();
            Grid.Invalidate();
        }

        #endregion

        #region Rows, focus and selection

        /// <summary>The grid row showing a row handle, -1 when the row is filtered out.</summary>
        private int GridRowOf(int rowHandle)
        {
            return rows != null ? rows.IndexOfHandle(rowHandle) : -1;
        }

        private int HandleOfGridRow(int gridRow)
        {
            return rows != null && gridRow >= 0 && gridRow < rows.Count ? rows.HandleAt(gridRow) : GridControl.InvalidRowHandle;
        }

        public override int DataRowCount
        {
            get
            {
                if (rows != null)
                    return rows.Count;
                IList list = List;
                return list != null ? list.Count : 0;
            }
        }

        public int RowCount { get { return DataRowCount; } }

        public bool IsValidRowHandle(int rowHandle)
        {
            if (rows != null)
                return GridRowOf(rowHandle) >= 0;
            IList list = List;
            return list != null && rowHandle >= 0 && rowHandle < list.Count;
        }

        /// <summary>
        /// This reads the data source by index, so it still returns a row that the filter hides. In
        /// DevExpress, such a handle is not valid and gives null.
        /// </summary>
        public object GetRow(int rowHandle)
        {
            IList list = List;
            return list != null && rowHandle >= 0 && rowHandle < list.Count ? list[rowHandle] : null;
        }

        public object GetFocusedRow() { return GetRow(FocusedRowHandle); }

        /// <summary>
        /// In this stub a handle and a data-source index are the same number, so both methods
        /// return their argument. In DevExpress, handles follow the view's filtered and sorted
        /// order. For example, with source rows 0 and 1 filtered out, source row 2 is shown first
        /// and has handle 0.
        /// </summary>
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
                if (!IsValidRowHandle(value))
                    return;
                ShowFocus(value);
                SetFocusedRow(value);
            }
        }

        /// <summary>Puts the grid's current cell on the row of a handle.</summary>
        private void ShowFocus(int rowHandle)
        {
            DataGridView grid = Grid;
            int gridRow = GridRowOf(rowHandle);
            if (grid == null || gridRow < 0 || gridRow >= grid.Rows.Count || grid.Columns.Count == 0)
                return;
            int col = grid.CurrentCell != null ? grid.CurrentCell.ColumnIndex : FirstDisplayedColumnIndex(grid);
            bool wasSyncing = syncing;
            syncing = true;
            try { grid.CurrentCell = grid.Rows[gridRow].Cells[col]; }
            catch (InvalidOperationException) { }
            finally { syncing = wasSyncing; }
        }

        /// <summary>After the rows were read again: the focused row keeps the focus while it is shown, else the first row takes it.</summary>
        private void RestoreFocus()
        {
            if (IsValidRowHandle(focusedRowHandle))
                ShowFocus(focusedRowHandle);
            else
                UpdateFocusedRow();
        }

        private void UpdateFocusedRow()
        {
            DataGridView grid = Grid;
            if (grid != null && grid.CurrentCell != null && rows != null)
                SetFocusedRow(HandleOfGridRow(grid.CurrentCell.RowIndex));
            else if (!IsValidRowHandle(focusedRowHandle))
                SetFocusedRow(FirstVisibleRow());
        }

        private int FirstVisibleRow()
        {
            if (rows != null)
                return HandleOfGridRow(0);
            IList list = List;
            return list != null && list.Count > 0 ? 0 : GridControl.InvalidRowHandle;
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
                int gridRow = grid.CurrentCell != null ? grid.CurrentCell.RowIndex : GridRowOf(focusedRowHandle);
                if (gridRow >= 0 && gridRow < grid.Rows.Count)
                    grid.CurrentCell = grid.Rows[gridRow].Cells[grid.Columns[value.FieldName].Index];
            }
        }

        public void MoveFirst()
        {
            int first = FirstVisibleRow();
            if (IsValidRowHandle(first))
                FocusedRowHandle = first;
        }

        public void MoveNext() { MoveBy(1); }

        public void MovePrev() { MoveBy(-1); }

        private void MoveBy(int step)
        {
            int gridRow = GridRowOf(focusedRowHandle);
            if (gridRow >= 0 && gridRow + step >= 0 && gridRow + step < DataRowCount)
                FocusedRowHandle = HandleOfGridRow(gridRow + step);
        }

        public void MakeRowVisible(int rowHandle)
        {
            DataGridView grid = Grid;
            int gridRow = GridRowOf(rowHandle);
            if (grid != null && gridRow >= 0 && gridRow < grid.Rows.Count)
                grid.FirstDisplayedScrollingRowIndex = gridRow;
        }

        public void SelectRow(int rowHandle)
        {
            DataGridView grid = Grid;
            int gridRow = GridRowOf(rowHandle);
            if (grid != null && gridRow >= 0 && gridRow < grid.Rows.Count)
                grid.Rows[gridRow].Selected = true;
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
            return grid.SelectedRows.Cast<DataGridViewRow>().Select(r => HandleOfGridRow(r.Index)).OrderBy(i => i).ToArray();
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

        /// <summary>Which rows of the data source pass the column filters and the filter string.</summary>
        private Func<object, bool> PassesFilter()
        {
            var conditions = new List<KeyValuePair<PropertyDescriptor, string>>();
            var filters = ActiveFilter.Cast<ViewColumnFilterInfo>().Select(f => f.Filter.FilterString).ToList();
            if (activeFilterString.Length > 0)
                filters.AddRange(Regex.Split(activeFilterString, @"\s+AND\s+", RegexOptions.IgnoreCase));
            // Only filters of the exact form [field] = 'value' on a known property become
            // conditions. Anything else is dropped without error: OR, <>, Like, functions, numbers
            // written without quotes, or an unknown field name. Rows it would hide stay shown.
            // DevExpress evaluates its full criteria language instead.
            foreach (string filter in filters)
            {
                Match m = filterPattern.Match(filter);
                PropertyDescriptor pd = m.Success ? FindProperty(m.Groups["field"].Value) : null;
                if (pd != null)
                    conditions.Add(new KeyValuePair<PropertyDescriptor, string>(pd, m.Groups["value"].Value.Replace("''", "'")));
            }
            // Values are compared as ordinal text via Convert.ToString, so case matters and
            // numbers and dates use the current culture's text form. A null value gives an empty
            // string, so [Name] = '' matches both null and empty. DevExpress compares typed values
            // instead.
            return row => conditions.All(c => Convert.ToString(c.Key.GetValue(row)) == c.Value);
        }

        /// <summary>Reads the rows again and shows those that pass the filter.</summary>
        internal void ApplyFilter()
        {
            if (rows == null)
                return;
            bool wasSyncing = syncing;
            syncing = true;
            try { rows.Refilter(PassesFilter()); }
            finally { syncing = wasSyncing; }
            RestoreFocus();
        }

        #endregion
    }

    /// <summary>The rows of a data source that pass a view's filter, as the list its DataGridView is bound to.
    /// Its properties are the data source's; a change of the data source is passed on.</summary>
    internal sealed class ViewRowList : IBindingList, ITypedList, IDisposable
    {
        private readonly ColumnView view;
        private readonly object dataSource;
        private readonly IList source;
        private readonly IBindingList notifier;
        private List<int> handles = new List<int>();
        private Func<object, bool> passes = row => true;

        public ViewRowList(ColumnView view, object dataSource)
        {
            this.view = view;
            this.dataSource = dataSource;
            source = ListBindingHelper.GetList(dataSource) as IList ?? new object[0];
            notifier = source as IBindingList;
            if (notifier != null)
                notifier.ListChanged += OnSourceChanged;
        }

        public int HandleAt(int index) { return handles[index]; }

        public int IndexOfHandle(int rowHandle) { return handles.IndexOf(rowHandle); }

        public void Refilter(Func<object, bool> filter)
        {
            passes = filter;
            List<int> shown = Enumerable.Range(0, source.Count).Where(i => passes(source[i])).ToList();
            if (shown.SequenceEqual(handles))
            {
                // The same rows: the grid reads their values again when it paints, and keeps its current cell and the cell
                // being edited (a reset would rebuild its rows, moving the current cell and taking the edit's text).
                view.Grid?.Invalidate();
                return;
            }
            handles = shown;
            ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        private void OnSourceChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0 && e.NewIndex < source.Count)
            {
                int index = handles.IndexOf(e.NewIndex);
                if (index >= 0 && passes(source[e.NewIndex]))
                {
                    ListChanged?.Invoke(this, new ListChangedEventArgs(ListChangedType.ItemChanged, index));
                    return;
                }
            }
            view.ApplyFilter();
        }

        public void Dispose()
        {
            if (notifier != null)
                notifier.ListChanged -= OnSourceChanged;
        }

        public event ListChangedEventHandler ListChanged;

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return ListBindingHelper.GetListItemProperties(dataSource);
        }

        public string GetListName(PropertyDescriptor[] listAccessors) { return string.Empty; }

        public object this[int index]
        {
            get { return source[handles[index]]; }
            set { throw new NotSupportedException(); }
        }

        public int Count { get { return handles.Count; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsFixedSize { get { return true; } }
        public bool IsSynchronized { get { return false; } }
        public object SyncRoot { get { return this; } }
        public bool AllowNew { get { return false; } }
        public bool AllowEdit { get { return true; } }
        public bool AllowRemove { get { return false; } }
        public bool SupportsChangeNotification { get { return true; } }
        public bool SupportsSearching { get { return false; } }
        public bool SupportsSorting { get { return false; } }
        public bool IsSorted { get { return false; } }
        public PropertyDescriptor SortProperty { get { return null; } }
        public ListSortDirection SortDirection { get { return ListSortDirection.Ascending; } }

        public bool Contains(object value) { return IndexOf(value) >= 0; }
        public int IndexOf(object value) { return handles.IndexOf(source.IndexOf(value)); }

        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < handles.Count; i++)
                array.SetValue(this[i], index + i);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (int handle in handles.ToArray())
                yield return source[handle];
        }

        public int Add(object value) { throw new NotSupportedException(); }
        public void Clear() { throw new NotSupportedException(); }
        public void Insert(int index, object value) { throw new NotSupportedException(); }
        public void Remove(object value) { throw new NotSupportedException(); }
        public void RemoveAt(int index) { throw new NotSupportedException(); }
        public object AddNew() { throw new NotSupportedException(); }
        public void AddIndex(PropertyDescriptor property) { }
        public void RemoveIndex(PropertyDescriptor property) { }
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        public void RemoveSort() { throw new NotSupportedException(); }
        public int Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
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
