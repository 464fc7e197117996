using System.Windows.Forms;


using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraVerticalGrid;

using ixreTra;
using qualenix;
using qualenix.Services;

namespace QueryDesigner
{
    #region . types .
#pragma warning disable 1591

    public enum Sort
    {
        NoSort,
        Ascending,
        Descending
    }

    public enum Aggregate
    {
        /// <summary>
        /// GroupBy has value zero, so it is the default of an uninitialised Aggregate field.
        /// </summary>
        GroupBy,
        Sum,
        Avg,
        Min,
        Max,
        Count,
        SumDistinct,
        AvgDistinct,
        MinDistinct,
        MaxDistinct,
        CountDistinct,
        StDev,
        StDevP,
        Var,
        VarP
    }

    public enum GroupByExtension
    {
        None,
        Cube,
        Rollup,
        All
    }
    internal enum TableType
    {
        Table,
        View,
        Procedure
    }
#pragma warning restore 1591
    #endregion
}
