using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// Base of the dashboard and item view models: what the export dialog asks of the element it
	/// exports, and the data service, which the dashboard view model registers for itself and its
	/// items.
	/// </summary>
	public abstract class BaseViewModelXpf : ViewModelBase {
		public abstract string ExportTitle { get; }
		protected internal IXPFService XpfDataService { get { return GetService<IDashboardService>().DataService; } }
		public abstract void ExportTo(DashboardExportFormat dashboardExportFormat, string fileName, IDashboardExportOptions options, string caption);
		public abstract IList<string> GetPdfProperties();
		public abstract IList<string> GetExcelProperties();
	}
}
