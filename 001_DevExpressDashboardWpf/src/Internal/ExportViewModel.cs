using DevExpress.DashboardCommon;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The export dialog: the element to export, the format, and the options container the
	/// dialog shows. The view puts the chosen file name in FileName before the container exports.
	/// </summary>
	public class ExportViewModel : ViewModelBase {
		public ExportViewModel(DashboardViewModelXpf dashboardViewModel) {
			DashboardViewModel = dashboardViewModel;
		}
		public DashboardViewModelXpf DashboardViewModel { get; private set; }
		public virtual BaseViewModelXpf ElementModel { get; set; }
		public virtual DashboardExportFormat ExportFormat { get; set; }
		public virtual string FileName { get; set; }
		/// <summary>
		/// The options container for the chosen format; only PDF has options here, other formats
		/// give null.
		/// </summary>
		public virtual object Options { get; set; }
		public void ShowOptions() {
			Options = ExportFormat == DashboardExportFormat.Pdf ? new PdfPropertiesContainer(this) : null;
			RaisePropertyChanged("Options");
		}
	}
}
