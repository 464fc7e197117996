using System.Collections.Generic;
using DevExpress.Mvvm;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The options dialog of one export format: fields start from the stored options (Initialize)
	/// and are written back to them before the export (Assign). The view shows the properties in
	/// VisibleProperties and locks those IsPropertyReadonly names.
	/// </summary>
	public abstract class ExportPropertiesContainerBase<TOptions> : BindableBase, IExportOptionsContainer {
		readonly ExportViewModel model;
		protected ExportPropertiesContainerBase(ExportViewModel model) {
			this.model = model;
			Initialize();
		}
		public virtual string Title { get; set; }
		protected BaseViewModelXpf ElementModel { get { return model.ElementModel; } }
		protected DashboardViewModelXpf DashboardViewModel { get { return model.DashboardViewModel; } }
		protected abstract string Caption { get; }
		public IList<string> VisibleProperties { get { return GetProperties(); } }
		public string SaveDialogFilters { get { return GetSaveDialogFilters(); } }
		public bool IsPropertyReadonly(string propertyName) {
			return IsReadonly(propertyName);
		}
		protected virtual void Initialize() {
			Title = ElementModel.ExportTitle;
		}
		protected abstract void Assign();
		protected abstract TOptions GetOptions();
		protected abstract string GetSaveDialogFilters();
		protected abstract void PerformExport(string fileName);
		protected abstract IList<string> GetProperties();
		protected virtual bool IsReadonly(string propertyName) {
			return false;
		}
		protected abstract object Create(ExportViewModel model);
		string IExportOptionsContainer.Caption { get { return Caption; } }
		/// <summary>
		/// Stores the fields as the options, then exports to the file the view chose, if any.
		/// </summary>
		public void Export() {
			Assign();
			if(!string.IsNullOrEmpty(model.FileName))
				PerformExport(model.FileName);
		}
		/// <summary>
		/// Drops the edits: the dialog gets a fresh container read from the stored options.
		/// </summary>
		public void Reset() {
			model.Options = Create(model);
		}
		public bool CanReset() {
			return true;
		}
	}
}
