using System;

namespace DevExpress.DashboardWpf {
	/// <summary>
	/// Data of the control's ConfigureItemDataCalculation event: which item's data is about to be
	/// calculated.
	/// </summary>
	public class ConfigureItemDataCalculationEventArgs : EventArgs {
		public ConfigureItemDataCalculationEventArgs(string dashboardItemName) {
			DashboardItemName = dashboardItemName;
		}
		public string DashboardItemName { get; private set; }
	}
	/// <summary>
	/// Data of the control's ConnectionError event: the data source that failed and why.
	/// </summary>
	public class ConnectionErrorWpfEventArgs : EventArgs {
		public ConnectionErrorWpfEventArgs(string dataSourceName, Exception exception) {
			DataSourceName = dataSourceName;
			Exception = exception;
		}
		public string DataSourceName { get; private set; }
		public Exception Exception { get; private set; }
		public bool Cancel { get; set; }
	}
}
