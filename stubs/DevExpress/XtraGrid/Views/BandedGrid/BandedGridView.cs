// Stand-in for the DevExpress WinForms banded grid view (DevExpress.XtraGrid.Views.BandedGrid), written from the way 004/005 call it.
// Bands group the view's columns under a caption; the hosted DataGridView shows the visible columns in one row of headers.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    public class BandedGridView : GridView
    {
        public BandedGridView()
        {
            Bands = new GridBandCollection(this, null);
        }

        public GridBandCollection Bands { get; private set; }

        public int BandPanelRowHeight { get; set; }

        /// <summary>
        /// Neither drag event is ever raised in this stub. DevExpress raises them while a column or
        /// band is dragged over the view and when it is dropped.
        /// </summary>
        public event DragObjectOverEventHandler DragObjectOver;
        public event DragObjectDropEventHandler DragObjectDrop;

        protected override GridColumn CreateColumn() { return new BandedGridColumn(); }

        public new BandedGridHitInfo CalcHitInfo(Point pt)
        {
            var info = new BandedGridHitInfo();
            FillHitInfo(info, pt);
            // This only ever gives Row, Column or None. A point over a data cell gives Row, not
            // RowCell, and no point gives Band, BandPanel, Footer or RowIndicator. In DevExpress
            // each of these areas has its own hit kind.
            info.HitTest = info.InRow ? BandedGridHitTest.Row
                : info.InColumnPanel ? BandedGridHitTest.Column : BandedGridHitTest.None;
            if (info.Column is BandedGridColumn)
                info.Band = ((BandedGridColumn)info.Column).OwnerBand;
            return info;
        }
    }

    public class BandedGridColumn : GridColumn
    {
        public BandedGridColumn()
        {
            SummaryItem = new GridColumnSummaryItem();
        }

        /// <summary>The band the column stands in (null when no band holds it).</summary>
        public GridBand OwnerBand { get; internal set; }

        public GridColumnSummaryItem SummaryItem { get; private set; }
    }

    /// <summary>A band: a caption over a group of columns.</summary>
    public class GridBand : Component
    {
        private bool visible = true;

        public GridBand()
        {
            AppearanceHeader = new AppearanceObject();
            OptionsBand = new GridBandOptions();
            Columns = new GridBandColumnCollection(this);
            Children = new GridBandCollection(null, this);
        }

        public string Caption { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Setting this only stores the flag, so the band's columns stay shown. In DevExpress,
        /// hiding a band also hides the columns under it.
        /// </summary>
        public bool Visible { get { return visible; } set { visible = value; } }
        public int VisibleIndex { get; set; }
        public AppearanceObject AppearanceHeader { get; private set; }
        public GridBandOptions OptionsBand { get; private set; }
        public GridBandColumnCollection Columns { get; private set; }

        /// <summary>The bands nested under this one.</summary>
        public GridBandCollection Children { get; private set; }

        public GridBand ParentBand { get; internal set; }

        private BandedGridView view;

        /// <summary>The view the band belongs to (its nested bands belong to it too).</summary>
        public BandedGridView View
        {
            get { return view; }
            internal set
            {
                view = value;
                foreach (GridBand child in Children)
                    child.View = value;
            }
        }
    }

    public class GridBandOptions
    {
        public bool AllowPress { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
    }

    /// <summary>The columns under a band.</summary>
    public class GridBandColumnCollection : IEnumerable
    {
        private readonly GridBand band;
        private readonly List<BandedGridColumn> columns = new List<BandedGridColumn>();

        internal GridBandColumnCollection(GridBand band) { this.band = band; }

        public int Count { get { return columns.Count; } }

        public BandedGridColumn this[int index] { get { return columns[index]; } }

        /// <summary>Moves the column under this band (out of the band it stood in).</summary>
        public void Add(BandedGridColumn column)
        {
            if (column.OwnerBand != null)
                column.OwnerBand.Columns.columns.Remove(column);
            columns.Add(column);
            column.OwnerBand = band;
            if (band.View != null)
                band.View.Columns.Add(column);
        }

        public void Remove(BandedGridColumn column)
        {
            if (columns.Remove(column))
                column.OwnerBand = null;
        }

        public IEnumerator GetEnumerator() { return columns.GetEnumerator(); }
    }

    public class GridBandCollection : IEnumerable
    {
        private readonly BandedGridView view;
        private readonly GridBand ownerBand;
        private readonly List<GridBand> bands = new List<GridBand>();

        internal GridBandCollection(BandedGridView view, GridBand ownerBand)
        {
            this.view = view;
            this.ownerBand = ownerBand;
        }

        public int Count { get { return bands.Count; } }

        public GridBand this[int index] { get { return bands[index]; } }

        /// <summary>The band with this name, null when there is none.</summary>
        public GridBand this[string name]
        {
            get { return bands.Find(b => b.Name == name); }
        }

        public GridBand Add(GridBand band)
        {
            bands.Add(band);
            band.View = view ?? ownerBand.View;
            band.ParentBand = ownerBand;
            return band;
        }

        public void AddRange(GridBand[] items)
        {
            foreach (GridBand band in items)
                Add(band);
        }

        public void Remove(GridBand band)
        {
            if (bands.Remove(band))
                band.View = null;
        }

        public IEnumerator GetEnumerator() { return bands.GetEnumerator(); }
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
    public enum BandedGridHitTest { None, Row, RowCell, Column, Band, ColumnPanel, BandPanel, Footer, RowIndicator }

    /// <summary>What lies under a point of a banded view.</summary>
    public class BandedGridHitInfo : DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo
    {
        public BandedGridHitTest HitTest { get; internal set; }
        public GridBand Band { get; internal set; }
    }

    /// <summary>Where a dragged column would drop.</summary>
    public class BandedColumnPositionInfo
    {
        public BandedColumnPositionInfo(GridBand band) { Band = band; Valid = true; }

        public GridBand Band { get; private set; }
        public bool Valid { get; set; }
    }
}
