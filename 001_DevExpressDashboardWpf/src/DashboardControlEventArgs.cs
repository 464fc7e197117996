using System;

namespace DevExpress.DashboardWpf {
	/// <summary>
	/// Data of the control's ConfigureItemDataCalculation event; nothing here raises it yet.
	/// </summary>
	public class ConfigureItemDataCalculationEventArgs : EventArgs {
	}
	/// <summary>
	/// Data of the control's ConnectionError event; nothing here raises it yet.
	/// </summary>
	public class ConnectionErrorWpfEventArgs : EventArgs {
	}
}
