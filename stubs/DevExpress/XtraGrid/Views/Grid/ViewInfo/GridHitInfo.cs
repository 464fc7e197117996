// Stand-in for the DevExpress WinForms grid view info (DevExpress.XtraGrid.Views.Grid.ViewInfo), written from the way 004/005 use it.
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    /// <summary>What lies under a point of a grid view.</summary>
    public class GridHitInfo
    {
        public GridHitInfo() { RowHandle = GridControl.InvalidRowHandle; }

        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; }
        public bool InRow { get; internal set; }
        public bool InGroupRow { get { return false; } }
        public bool InColumnPanel { get; internal set; }
    }

    /// <summary>A cell being painted.</summary>
    public class GridCellInfo
    {
        public GridCellInfo(GridColumn column, int rowHandle, GridRowCellState state)
        {
            Column = column;
            RowHandle = rowHandle;
            State = state;
        }

        public GridColumn Column { get; private set; }
        public int RowHandle { get; private set; }
        public GridRowCellState State { get; private set; }
    }
}
