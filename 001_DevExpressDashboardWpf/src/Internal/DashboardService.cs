/*
 * Keeps the data service passed to the constructor and exposes it read-only through DataService as
 * a view service implementing IDashboardService.
 */
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.Mvvm.UI;

namespace DevExpress.DashboardWpf.Internal {
	class DashboardService : ViewServiceBase, IDashboardService {
		public IXPFService DataService { get; private set; }
		public DashboardService(IXPFService dataService) {
			this.DataService = dataService;
		}
	}
}
