// Stand-in for the DevExpress WinForms grid painting arguments (DevExpress.XtraGrid.Drawing), written from the way 004/005 use them.
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraGrid;

namespace DevExpress.XtraGrid.Drawing
{
    /// <summary>What the filter panel below the rows shows.</summary>
    public class GridFilterPanelInfoArgs
    {
        public string DisplayText { get; set; }
    }

    /// <summary>What a footer cell shows: a summary's value and its text.</summary>
    public class FooterCellInfoArgs
    {
        public FooterCellInfoArgs(GridSummaryItem summaryItem, object value, string displayText)
        {
            SummaryItem = summaryItem;
            Value = value;
            DisplayText = displayText;
        }

        public GridSummaryItem SummaryItem { get; private set; }
        public object Value { get; private set; }
        public string DisplayText { get; set; }
    }

    /// <summary>A row indicator cell (the row header at the left).</summary>
    public class IndicatorInfoArgs
    {
        public IndicatorInfoArgs(Graphics graphics, Rectangle bounds, bool isRowIndicator)
        {
            Graphics = graphics;
            Bounds = bounds;
            IsRowIndicator = isRowIndicator;
            ImageIndex = -1;
        }

        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public bool IsRowIndicator { get; private set; }
        public object ImageCollection { get; set; }
        public int ImageIndex { get; set; }
    }

    /// <summary>Paints the default look of an indicator cell.</summary>
    public class IndicatorPainter
    {
        public void DrawObject(IndicatorInfoArgs info)
        {
            if (info == null || info.Graphics == null)
                return;
            ControlPaint.DrawButton(info.Graphics, info.Bounds, ButtonState.Normal);
        }
    }
}
