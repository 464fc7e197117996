// Stand-in for the DevExpress WinForms grid dragging namespace (DevExpress.XtraGrid.Dragging), written from the way 005 uses it:
// the namespace is only imported, so it holds one type.
namespace DevExpress.XtraGrid.Dragging
{
    /// <summary>What is being dragged in a grid view (a column or a band).</summary>
    public class GridDragObject
    {
        public GridDragObject(object dragObject) { DragObject = dragObject; }

        public object DragObject { get; private set; }
    }
}
