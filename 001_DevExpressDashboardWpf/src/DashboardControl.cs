// Stand-in for the WPF dashboard control that hosts these view models; its sources are not part
// of this library. It renders nothing: it holds what the view models ask of it (the dashboard,
// the export options, the layout items, the maximized item, resources) and runs queued actions on
// its dispatcher. It is no WPF element, so it also works where WPF does not run.
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardWpf.Internal;

namespace DevExpress.DashboardWpf {
	public class DashboardControl : DispatcherObject {
		readonly Dictionary<object, object> resources = new Dictionary<object, object>();
		DashboardLayoutManager layoutManager;
		public DashboardControl() {
			ShowParametersButton = true;
			PdfExportOptions = new DashboardPdfExportOptions();
		}
		public Dashboard Dashboard { get; private set; }
		public DashboardViewModelXpf ViewModel { get; private set; }
		public bool ShowParametersButton { get; set; }
		public bool RaiseExceptions { get; set; }
		public DashboardPdfExportOptions PdfExportOptions { get; private set; }
		public string MaximizedDashboardItemName { get; private set; }
		public double ActualWidth { get; set; }
		public double ActualHeight { get; set; }
		public IDictionary<object, object> Resources { get { return resources; } }
		/// <summary>
		/// Shows the service's dashboard and loads its data.
		/// </summary>
		public void Load(IXPFService dataService) {
			Dashboard = dataService.Dashboard;
			layoutManager = null;
			ViewModel = new DashboardViewModelXpf(dataService, false) { DashboardControl = this };
			ViewModel.ExportViewModel = ViewModel.CreateExportViewModel();
			ViewModel.LoadData();
		}
		public void SetFullscreenItem(string dashboardItemName) {
			MaximizedDashboardItemName = dashboardItemName;
		}
		public void InvalidateVisual() {
		}
		/// <summary>
		/// Runs the action on the control's dispatcher once the current work is done.
		/// </summary>
		public void Add(Action action) {
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
		}
		public object FindResource(object resourceKey) {
			object resource;
			if(!resources.TryGetValue(resourceKey, out resource))
				throw new KeyNotFoundException(string.Format("Resource '{0}' not found", resourceKey));
			return resource;
		}
		public DashboardLayoutManager GetLayoutManager() {
			return layoutManager ?? (layoutManager = new DashboardLayoutManager(ViewModel.Layout));
		}
	}
}
