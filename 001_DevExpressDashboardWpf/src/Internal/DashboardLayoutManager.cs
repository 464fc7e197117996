using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.DashboardCommon.Layout;
using DevExpress.Xpf.Docking;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The layout items the control shows, built from the dashboard view model's layout tree:
	/// a group for each node with children, an item for each dashboard item.
	/// </summary>
	public class DashboardLayoutManager {
		public DashboardLayoutManager(DashboardItemWrapper layout) {
			LayoutRoot = CreateLayoutItem(layout);
		}
		public BaseLayoutItem LayoutRoot { get; private set; }
		/// <summary>
		/// The layout item of that name, or null.
		/// </summary>
		public BaseLayoutItem GetItem(string name) {
			return FindItem(LayoutRoot, name);
		}
		static BaseLayoutItem FindItem(BaseLayoutItem item, string name) {
			if(item.Name == name)
				return item;
			LayoutGroup group = item as LayoutGroup;
			return group == null ? null : group.Items.Select(child => FindItem(child, name)).FirstOrDefault(found => found != null);
		}
		static BaseLayoutItem CreateLayoutItem(DashboardItemWrapper wrapper) {
			BaseLayoutItem item;
			if(wrapper.DashboardLayoutNode.IsGroup) {
				DashboardPane pane = wrapper.DashboardLayoutNode as DashboardPane;
				DashboardLayoutGroup group = new DashboardLayoutGroup {
					Name = wrapper.DashboardLayoutNode.DashboardItemName,
					Orientation = pane != null && pane.Orientation == DashboardLayoutGroupOrientation.Vertical ? Orientation.Vertical : Orientation.Horizontal
				};
				foreach(DashboardItemWrapper child in wrapper.Children)
					group.Items.Add(CreateLayoutItem(child));
				item = group;
			} else {
				BaseDashboardItemViewModelXpf itemViewModel = wrapper.ViewModel as BaseDashboardItemViewModelXpf;
				item = itemViewModel != null ? itemViewModel.CreateLayoutItem() : new DashboardLayoutItem { Name = wrapper.DashboardLayoutNode.DashboardItemName };
			}
			if(wrapper.ViewModel != null) {
				item.ItemWidth = wrapper.ViewModel.ItemWidth;
				item.ItemHeight = wrapper.ViewModel.ItemHeight;
			}
			return item;
		}
	}
	public class DashboardLayoutGroup : LayoutGroup {
	}
	/// <summary>
	/// The panel of one dashboard item.
	/// </summary>
	public class DashboardLayoutItem : BaseLayoutItem {
		public DashboardLayoutItem() {
		}
		public DashboardLayoutItem(BaseDashboardItemViewModelXpf viewModel) {
			Name = viewModel.DashboardItemName;
			ViewModel = viewModel;
		}
		public BaseDashboardItemViewModelXpf ViewModel { get; private set; }
	}
}
