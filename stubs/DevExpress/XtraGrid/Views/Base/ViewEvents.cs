// Stand-in for the DevExpress WinForms grid view events (DevExpress.XtraGrid.Views.Base), written from the way 004/005 handle them.
using System;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public enum GridAnimationType { Default, AnimateAllContent, AnimateFocusedItem, NeverAnimate }

    [Flags]
    public enum GridRowCellState { Default = 0, Dirty = 1, Focused = 2, Selected = 4, FocusedAndGridFocused = 8, GridFocused = 16, Even = 32, Odd = 64 }

    public enum ShowButtonModeEnum { Default, ShowAlways, ShowForFocusedRow, ShowForFocusedCell, ShowOnlyInEditor }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }

    public delegate void RowEventHandler(object sender, RowEventArgs e);

    public class RowEventArgs : EventArgs
    {
        public RowEventArgs(int rowHandle) { RowHandle = rowHandle; }

        public int RowHandle { get; private set; }
    }

    /// <summary>Painting of one cell (the stand-in paints cells itself and does not raise it).</summary>
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    /// <summary>
    /// Unlike DevExpress, whose arguments also carry a settable DisplayText and a graphics cache,
    /// these arguments hold only the constructor's values and Handled.
    /// </summary>
    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, object cell)
        {
            Graphics = graphics;
            Bounds = bounds;
            Appearance = appearance;
            RowHandle = rowHandle;
            Column = column;
            CellValue = cellValue;
            Cell = cell;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public object Cell { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomDrawObjectEventHandler(object sender, CustomDrawObjectEventArgs e);

    /// <summary>
    /// DevExpress's version also gives the painted object's bounds, appearance and graphics cache;
    /// this stub gives only Graphics, Info and Handled.
    /// </summary>
    public class CustomDrawObjectEventArgs : EventArgs
    {
        public CustomDrawObjectEventArgs(Graphics graphics, object info)
        {
            Graphics = graphics;
            Info = info;
        }

        public Graphics Graphics { get; private set; }
        public object Info { get; private set; }
        public bool Handled { get; set; }
    }

    /// <summary>A column or band dragged over the view's header (the stand-in has no header dragging).</summary>
    public delegate void DragObjectOverEventHandler(object sender, DragObjectOverEventArgs e);

    public class DragObjectOverEventArgs : EventArgs
    {
        public DragObjectOverEventArgs(object dragObject, object dropInfo)
        {
            DragObject = dragObject;
            DropInfo = dropInfo;
        }

        public object DragObject { get; private set; }
        public object DropInfo { get; private set; }
    }

    public delegate void DragObjectDropEventHandler(object sender, DragObjectDropEventArgs e);

    public class DragObjectDropEventArgs : EventArgs
    {
        public DragObjectDropEventArgs(object dragObject) { DragObject = dragObject; }

        public object DragObject { get; private set; }
    }
}
