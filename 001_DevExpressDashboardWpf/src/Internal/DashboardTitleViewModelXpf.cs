using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The dashboard title and the master filter values shown beside it.
	/// </summary>
	public class DashboardTitleViewModelXpf : BindableBase {
		object masterFilterValues;
		public DashboardTitleViewModelXpf(DashboardViewModelXpf dashboardViewModel, DashboardTitleViewModel model) {
			DashboardViewModel = dashboardViewModel;
			Model = model;
		}
		public DashboardViewModelXpf DashboardViewModel { get; private set; }
		public DashboardTitleViewModel Model { get; private set; }
		public string Title { get { return Model.Text; } }
		/// <summary>
		/// A single value, a list of TitleMasterFilterValue, or null.
		/// </summary>
		public object MasterFilterValues {
			get { return masterFilterValues; }
			set {
				masterFilterValues = value;
				RaisePropertyChanged("MasterFilterValues");
			}
		}
	}
	/// <summary>
	/// The filter values of one dimension as the title shows them.
	/// </summary>
	public class TitleMasterFilterValue {
		public TitleMasterFilterValue(DimensionFilterValues filterValues) {
			Name = filterValues.Name;
			Values = filterValues.Values.Select(value => value.ToString()).ToList();
		}
		public string Name { get; private set; }
		public IList<string> Values { get; private set; }
	}
}
