using System.Collections.Generic;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The Excel export option names that the dashboard and its items show.
	/// </summary>
	public static class ExcelPropertiesContainer {
		public static IList<string>
			ExportToExcelDashboardOptions = new[] { "ExportFilters", "ExportParameters", "DashboardStatePosition" },
			ExportToExcelItemOptions = new[] { "Format", "CsvValueSeparator", "ExportFilters", "ExportParameters", "DashboardStatePosition" };
	}
}
