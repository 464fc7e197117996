using System.Windows;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The view model of a layout group that is no dashboard item.
	/// </summary>
	public class LayoutGroupViewModel : ViewModelBase, ILayoutItemViewModel {
		public bool IsItemWidthSet { get; set; }
		public bool IsItemHeightSet { get; set; }
		public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
		public GridLength ItemHeight { get; set; } = new GridLength(1, GridUnitType.Star);
	}
}
