using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWpf {
    /// <summary>
    /// Represents the method that handles the <see cref="DashboardControl.ExcelDataSourceBeforeFill"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">A <see cref="ExcelDataSourceBeforeFillEventArgs"/> object that contains the event data.</param>
    public delegate void ExcelDataSourceBeforeFillEventHandler(object sender, ExcelDataSourceBeforeFillEventArgs e);
}
