/*
 * Backs the parameters dialog over the dashboard held by the view model's data service, which also
 * supplies look-up values. Submit copies the edited values into the dashboard before invalidating
 * and reloading the items, so the reload sees the new values.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The parameters dialog: one ParameterViewModel per dashboard parameter. Submit stores the
	/// values in the dashboard and reloads every item.
	/// </summary>
	public class ParametersViewModel : ViewModelBase {
		readonly DashboardViewModelXpf dashboardViewModel;
		public ParametersViewModel(DashboardViewModelXpf dashboardViewModel) {
			this.dashboardViewModel = dashboardViewModel;
			// Every parameter starts with an empty list of values.
			Parameters = Dashboard.Parameters.Select(parameter => new ParameterViewModel(this, new DashboardParameterViewModel(parameter, new ParameterValueViewModel[0]))).ToList();
		}
		Dashboard Dashboard { get { return dashboardViewModel.XpfDataService.Dashboard; } }
		public IList<ParameterViewModel> Parameters { get; private set; }
		public object GetLookUpSetting(string parameterName) {
			// The name must exist: First throws InvalidOperationException when no parameter has
			// it.
			return Dashboard.Parameters.First(parameter => parameter.Name == parameterName).LookUpSettings;
		}
		public IEnumerable<ParameterValueViewModel> LoadValues(DynamicListLookUpSettings settings) {
			return dashboardViewModel.XpfDataService.GetLookUpValues(settings);
		}
		public void Submit() {
			foreach(ParameterViewModel parameter in Parameters)
				Dashboard.Parameters.First(p => p.Name == parameter.Name).Value = parameter.Value;
			dashboardViewModel.InvalidateAllItems();
			dashboardViewModel.LoadData();
		}
	}
}
