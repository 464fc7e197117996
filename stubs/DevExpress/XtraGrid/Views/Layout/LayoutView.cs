// Stand-in for the DevExpress WinForms layout (card) view (DevExpress.XtraGrid.Views.Layout), written from the way 004 uses it:
// the code only tests a grid's view for it and reads its focused row.
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Layout
{
    /// <summary>A view that shows each row as a card; the stand-in shows its rows as a table.</summary>
    public class LayoutView : ColumnView
    {
        protected override bool IsEditable { get { return true; } }

        protected override void ApplyOptions() { }
    }
}

namespace DevExpress.XtraGrid.Views.Layout.ViewInfo
{
    /// <summary>What lies under a point of a layout view (the namespace is only imported).</summary>
    public class LayoutViewHitInfo
    {
        public int RowHandle { get; internal set; }
    }
}
