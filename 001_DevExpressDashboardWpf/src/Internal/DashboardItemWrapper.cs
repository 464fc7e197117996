using System.Collections.Generic;
using DevExpress.DashboardCommon.Layout;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// One node of the dashboard's layout tree: the layout node it was built from, its view model
	/// and its children.
	/// </summary>
	public class DashboardItemWrapper : IDashboardItemWrapper {
		readonly List<DashboardItemWrapper> children = new List<DashboardItemWrapper>();
		public IDashboardLayoutNode DashboardLayoutNode { get; set; }
		public ILayoutItemViewModel ViewModel { get; set; }
		public IList<DashboardItemWrapper> Children { get { return children; } }
		IEnumerable<IDashboardItemWrapper> IDashboardItemWrapper.Children { get { return children; } }
		public void AddChild(DashboardItemWrapper child) {
			children.Add(child);
		}
	}
}
