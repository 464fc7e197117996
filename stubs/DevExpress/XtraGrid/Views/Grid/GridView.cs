// Stand-in for the DevExpress WinForms grid view (DevExpress.XtraGrid.Views.Grid), written from the way 004/005 call it.
// Rows and columns come from ColumnView; this adds the grid's options, appearances and menu events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Drawing;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle { Default, CellFocus, RowFocus, RowFullFocus, None }

    public enum GridMenuType { User, Summary, Column, Group, Row }

    /// <summary>A table of rows and columns.</summary>
    public class GridView : ColumnView
    {
        public GridView()
        {
            Appearance = new GridViewAppearances();
            OptionsBehavior = new GridOptionsBehavior(OptionsChanged);
            OptionsSelection = new GridOptionsSelection(OptionsChanged);
            OptionsView = new GridOptionsView(OptionsChanged);
            OptionsDetail = new GridOptionsDetail();
            OptionsCustomization = new GridOptionsCustomization();
            OptionsFilter = new GridOptionsFilter();
            OptionsHint = new GridOptionsHint();
            OptionsLayout = new GridOptionsLayout();
            OptionsNavigation = new GridOptionsNavigation();
            OptionsPrint = new GridOptionsPrint();
            GroupSummary = new GridGroupSummaryItemCollection();
            GroupedColumns = new GridColumnCollection(this);
            VisibleColumns = new GridVisibleColumns(this);
        }

        public GridViewAppearances Appearance { get; private set; }
        public GridOptionsBehavior OptionsBehavior { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsDetail OptionsDetail { get; private set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsFilter OptionsFilter { get; private set; }
        public GridOptionsHint OptionsHint { get; private set; }
        public GridOptionsLayout OptionsLayout { get; private set; }
        public GridOptionsNavigation OptionsNavigation { get; private set; }
        public GridOptionsPrint OptionsPrint { get; private set; }

        public GridGroupSummaryItemCollection GroupSummary { get; private set; }

        /// <summary>The columns rows are grouped by: the stand-in does not group, so it stays empty.</summary>
        public GridColumnCollection GroupedColumns { get; private set; }

        public int GroupCount { get { return GroupedColumns.Count; } }

        public GridVisibleColumns VisibleColumns { get; private set; }

        public BorderStyles BorderStyle { get; set; }
        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public string GroupFormat { get; set; }
        public string GroupPanelText { get; set; }
        public string PreviewFieldName { get; set; }
        public int FooterPanelHeight { get; set; }
        /// <summary>
        /// Always 0 and read-only in this stub, unlike DevExpress, where RowSeparatorHeight can be
        /// set to add space between rows.
        /// </summary>
        public int RowSeparatorHeight { get { return 0; } }

        /// <summary>
        /// This reads and writes the DataGridView's header height instead of keeping its own value:
        /// without a grid the getter gives 20 and the setter does nothing. Zero or negative values
        /// are ignored, whereas DevExpress takes -1 to mean automatic height. Values from 1 to 3
        /// become 4 because a DataGridView refuses a smaller header height; for example, 2 gives 4.
        /// </summary>
        public int ColumnPanelRowHeight
        {
            get { return Grid != null ? Grid.ColumnHeadersHeight : 20; }
            set
            {
                if (Grid != null && value > 0)
                {
                    Grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                    Grid.ColumnHeadersHeight = Math.Max(value, 4);
                }
            }
        }

        /// <summary>
        /// Like ColumnPanelRowHeight, this maps onto the DataGridView row template. It gives 20
        /// without a grid and ignores values of zero or less, where DevExpress treats -1 as
        /// automatic row height.
        /// </summary>
        public int RowHeight
        {
            get { return Grid != null ? Grid.RowTemplate.Height : 20; }
            set { if (Grid != null && value > 0) Grid.RowTemplate.Height = value; }
        }

        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowIndicatorCustomDrawEventHandler CustomDrawRowIndicator;
        public event FooterCellCustomDrawEventHandler CustomDrawFooterCell;
        public event CustomDrawObjectEventHandler CustomDrawFilterPanel;
        public event CustomMasterRowEventHandler MasterRowExpanded;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event FilterPopupCheckedListBoxEventHandler ShowFilterPopupCheckedListBox;
        public event RowEventHandler GroupRowExpanded;
        public event RowEventHandler GroupRowCollapsed;

        protected override bool IsEditable
        {
            get { return OptionsBehavior.Editable && !OptionsBehavior.ReadOnly; }
        }

        /// <summary>
        /// Only these four options reach the DataGridView. The other options on this view are
        /// stored but change nothing on screen, unlike in DevExpress. EditorShowMode.MouseDown
        /// opens an editor as soon as a cell is entered, and every other mode waits for a keystroke
        /// or F2.
        /// </summary>
        protected override void ApplyOptions()
        {
            DataGridView grid = Grid;
            grid.MultiSelect = OptionsSelection.MultiSelect;
            grid.RowHeadersVisible = OptionsView.ShowIndicator;
            grid.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth
                ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            grid.EditMode = OptionsBehavior.EditorShowMode == EditorShowMode.MouseDown
                ? DataGridViewEditMode.EditOnEnter : DataGridViewEditMode.EditOnKeystrokeOrF2;
        }

        /// <summary>CustomDrawCell handlers set a cell's colours and font (the DataGridView paints the cell; Graphics is null).</summary>
        protected override void OnCellFormatting(GridColumn column, int rowHandle, object cellValue, DataGridViewCellFormattingEventArgs e)
        {
            if (CustomDrawCell == null)
                return;
            DataGridView grid = Grid;
            DataGridViewCellStyle style = e.CellStyle;
            bool selected = grid.Rows[e.RowIndex].Selected;
            var state = GridRowCellState.Default;
            if (selected)
                state |= GridRowCellState.Selected;
            if (grid.CurrentCell != null && grid.CurrentCell.RowIndex == e.RowIndex)
                state |= GridRowCellState.Focused | (grid.Focused ? GridRowCellState.GridFocused : GridRowCellState.Default);
            var appearance = new AppearanceObject
            {
                BackColor = selected ? style.SelectionBackColor : style.BackColor,
                ForeColor = selected ? style.SelectionForeColor : style.ForeColor,
                Font = style.Font ?? grid.Font,
            };
            var args = new RowCellCustomDrawEventArgs(null, grid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, false), appearance,
                rowHandle, column, cellValue, new GridCellInfo(column, rowHandle, state));
            // The Handled flag a handler sets is never read here. In DevExpress, setting Handled
            // suppresses the default painting; in this stub the DataGridView always paints the
            // cell.
            CustomDrawCell(this, args);
            // An empty colour (a handler copied one nobody set) leaves the cell's own.
            if (selected)
            {
                if (!appearance.BackColor.IsEmpty) style.SelectionBackColor = appearance.BackColor;
                if (!appearance.ForeColor.IsEmpty) style.SelectionForeColor = appearance.ForeColor;
            }
            else
            {
                if (!appearance.BackColor.IsEmpty) style.BackColor = appearance.BackColor;
                if (!appearance.ForeColor.IsEmpty) style.ForeColor = appearance.ForeColor;
            }
            style.Font = appearance.Font;
        }

        /// <summary>The visible column at this position, null past the last.</summary>
        public GridColumn GetVisibleColumn(int visibleIndex)
        {
            List<GridColumn> visible = VisibleColumnList();
            return visibleIndex >= 0 && visibleIndex < visible.Count ? visible[visibleIndex] : null;
        }

        /// <summary>Master-detail views are not shown by the stand-in.</summary>
        public BaseView GetDetailView(int rowHandle, int relationIndex) { return null; }

        /// <summary>
        /// With no grouping in this stub, every row counts as a data row. The expand and collapse
        /// calls below do nothing, so GroupRowExpanded and GroupRowCollapsed are never raised.
        /// </summary>
        public bool IsGroupRow(int rowHandle) { return false; }

        public bool GetRowExpanded(int rowHandle) { return false; }

        public int GetParentRowHandle(int rowHandle) { return GridControl.InvalidRowHandle; }

        public int GetChildRowCount(int rowHandle) { return 0; }

        public int GetChildRowHandle(int rowHandle, int childIndex) { return GridControl.InvalidRowHandle; }

        public void ExpandGroupRow(int rowHandle, bool recursive) { }

        public void ExpandAllGroups() { }

        public void CollapseAllGroups() { }

        public virtual GridHitInfo CalcHitInfo(Point pt)
        {
            var info = new GridHitInfo();
            FillHitInfo(info, pt);
            return info;
        }

        protected void FillHitInfo(GridHitInfo info, Point pt)
        {
            DataGridView grid = Grid;
            if (grid == null)
                return;
            DataGridView.HitTestInfo hit = grid.HitTest(pt.X, pt.Y);
            if (hit.ColumnIndex >= 0)
                info.Column = grid.Columns[hit.ColumnIndex].Tag as GridColumn;
            if (hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader)
            {
                info.RowHandle = hit.RowIndex;
                info.InRow = true;
            }
            info.InColumnPanel = hit.Type == DataGridViewHitTestType.ColumnHeader;
        }

        /// <summary>A right click asks the handlers for a menu (a column menu over the headers, else a row menu) and shows it.</summary>
        protected override void OnGridMouseUp(MouseEventArgs e)
        {
            // The menu starts with no items and is shown only if a handler adds some and leaves
            // Allow set. DevExpress instead offers built-in column header items. Any right click
            // outside the headers, even over empty space, is reported as GridMenuType.Row, and the
            // event is raised only while a handler is attached.
            if (e.Button == MouseButtons.Right && PopupMenuShowing != null)
            {
                GridHitInfo hit = CalcHitInfo(e.Location);
                var args = new PopupMenuShowingEventArgs(hit.InColumnPanel ? GridMenuType.Column : GridMenuType.Row, new GridViewMenu(this), hit);
                PopupMenuShowing(this, args);
                if (args.Allow && args.Menu.Items.Count > 0)
                    args.Menu.Show(GridControl, e.Location);
            }
            base.OnGridMouseUp(e);
        }
    }

    public class GridViewAppearances
    {
        public AppearanceObject Empty { get; } = new AppearanceObject();
        public AppearanceObject FooterPanel { get; } = new AppearanceObject();
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject();
        public AppearanceObject GroupRow { get; } = new AppearanceObject();
        public AppearanceObject DetailTip { get; } = new AppearanceObject();
        public AppearanceObject Row { get; } = new AppearanceObject();
    }

    /// <summary>The visible columns in their order.</summary>
    public class GridVisibleColumns : IEnumerable
    {
        private readonly ColumnView view;

        internal GridVisibleColumns(ColumnView view) { this.view = view; }

        public int Count { get { return view.VisibleColumnList().Count; } }

        public GridColumn this[int index]
        {
            get
            {
                List<GridColumn> list = view.VisibleColumnList();
                return index >= 0 && index < list.Count ? list[index] : null;
            }
        }

        public IEnumerator GetEnumerator() { return view.VisibleColumnList().GetEnumerator(); }
    }

    /// <summary>The menu a view shows for a right click; PopupMenuShowing handlers add items.</summary>
    public class GridViewMenu
    {
        internal GridViewMenu(GridView view) { View = view; }

        public GridView View { get; private set; }

        public List<DXMenuItem> Items { get; } = new List<DXMenuItem>();

        internal void Show(Control control, Point location)
        {
            var strip = new ContextMenuStrip();
            foreach (DXMenuItem item in Items)
                strip.Items.Add(item.CreateToolStripItem());
            strip.Closed += (s, e) => control.BeginInvoke(new Action(strip.Dispose));
            strip.Show(control, location);
        }
    }

    public class GridOptionsBehavior
    {
        private readonly Action changed;
        private bool editable = true;
        private bool readOnly;
        private EditorShowMode editorShowMode;

        internal GridOptionsBehavior(Action changed) { this.changed = changed; }

        public bool Editable { get { return editable; } set { if (editable == value) return; editable = value; changed(); } }
        public bool ReadOnly { get { return readOnly; } set { if (readOnly == value) return; readOnly = value; changed(); } }
        public EditorShowMode EditorShowMode { get { return editorShowMode; } set { if (editorShowMode == value) return; editorShowMode = value; changed(); } }
        public bool AllowIncrementalSearch { get; set; }
        public bool FocusLeaveOnTab { get; set; }
        public bool KeepGroupExpandedOnSorting { get; set; }
    }

    public class GridOptionsSelection
    {
        private readonly Action changed;
        private bool multiSelect;

        internal GridOptionsSelection(Action changed) { this.changed = changed; }

        public bool MultiSelect { get { return multiSelect; } set { if (multiSelect == value) return; multiSelect = value; changed(); } }
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
    }

    public class GridOptionsView
    {
        private readonly Action changed;
        private bool showIndicator = true;
        private bool columnAutoWidth = true;

        internal GridOptionsView(Action changed) { this.changed = changed; }

        public bool ShowIndicator { get { return showIndicator; } set { if (showIndicator == value) return; showIndicator = value; changed(); } }
        public bool ColumnAutoWidth { get { return columnAutoWidth; } set { if (columnAutoWidth == value) return; columnAutoWidth = value; changed(); } }
        public GridAnimationType AnimationType { get; set; }
        public int BestFitMaxRowCount { get; set; }
        public FilterButtonShowMode HeaderFilterButtonShowMode { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowBands { get; set; } = true;
    }

    public class GridOptionsDetail
    {
        public bool AllowExpandEmptyDetails { get; set; }
        public bool EnableDetailToolTip { get; set; }
        public bool ShowDetailTabs { get; set; } = true;
        public bool AutoZoomDetail { get; set; }
    }

    public class GridOptionsCustomization
    {
        public bool AllowChangeBandParent { get; set; }
        public bool AllowChangeColumnParent { get; set; }
        public bool AllowRowSizing { get; set; }
    }

    public class GridOptionsFilter
    {
        public int MRUFilterListPopupCount { get; set; }
        public bool ShowAllTableValuesInCheckedFilterPopup { get; set; }
    }

    public class GridOptionsHint
    {
        public bool ShowCellHints { get; set; } = true;
    }

    public class GridOptionsLayout
    {
        public bool StoreAppearance { get; set; }
    }

    public class GridOptionsNavigation
    {
        public bool EnterMoveNextColumn { get; set; }
    }

    public class GridOptionsPrint
    {
        public bool ExpandAllGroups { get; set; } = true;
        public bool PrintDetails { get; set; }
        public bool PrintFilterInfo { get; set; }
        public bool PrintSelectedRowsOnly { get; set; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, GridViewMenu menu, GridHitInfo hitInfo)
        {
            MenuType = menuType;
            Menu = menu;
            HitInfo = hitInfo;
            Allow = true;
        }

        public GridMenuType MenuType { get; private set; }
        public GridViewMenu Menu { get; private set; }
        public GridHitInfo HitInfo { get; private set; }
        public bool Allow { get; set; }
    }

    public delegate void CustomMasterRowEventHandler(object sender, CustomMasterRowEventArgs e);

    public class CustomMasterRowEventArgs : EventArgs
    {
        public CustomMasterRowEventArgs(int rowHandle, int relationIndex)
        {
            RowHandle = rowHandle;
            RelationIndex = relationIndex;
        }

        public int RowHandle { get; private set; }
        public int RelationIndex { get; private set; }
    }

    public delegate void FilterPopupCheckedListBoxEventHandler(object sender, FilterPopupCheckedListBoxEventArgs e);

    /// <summary>The checked-list filter popup of a column header (the stand-in has no header filter popup).</summary>
    public class FilterPopupCheckedListBoxEventArgs : EventArgs
    {
        public FilterPopupCheckedListBoxEventArgs(GridColumn column, RepositoryItemCheckedComboBoxEdit checkedComboBox)
        {
            Column = column;
            CheckedComboBox = checkedComboBox;
        }

        public GridColumn Column { get; private set; }
        public RepositoryItemCheckedComboBoxEdit CheckedComboBox { get; private set; }
    }

    public delegate void FooterCellCustomDrawEventHandler(object sender, FooterCellCustomDrawEventArgs e);

    public class FooterCellCustomDrawEventArgs : EventArgs
    {
        public FooterCellCustomDrawEventArgs(Graphics graphics, GridColumn column, FooterCellInfoArgs info)
        {
            Graphics = graphics;
            Column = column;
            Info = info;
        }

        public Graphics Graphics { get; private set; }
        public GridColumn Column { get; private set; }
        public FooterCellInfoArgs Info { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void RowIndicatorCustomDrawEventHandler(object sender, RowIndicatorCustomDrawEventArgs e);

    public class RowIndicatorCustomDrawEventArgs : EventArgs
    {
        public RowIndicatorCustomDrawEventArgs(Graphics graphics, int rowHandle, IndicatorInfoArgs info)
        {
            Graphics = graphics;
            RowHandle = rowHandle;
            Info = info;
            Painter = new IndicatorPainter();
        }

        public Graphics Graphics { get; private set; }
        public int RowHandle { get; private set; }
        public IndicatorInfoArgs Info { get; private set; }
        public Rectangle Bounds { get { return Info.Bounds; } }
        public IndicatorPainter Painter { get; private set; }
        public bool Handled { get; set; }
    }
}
