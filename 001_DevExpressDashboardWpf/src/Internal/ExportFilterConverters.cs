using System.ComponentModel;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The shared page layout has no automatic flag, so it offers Portrait and Landscape only.
	/// </summary>
	public class PageLayoutFilterConverter : EnumConverter {
		public PageLayoutFilterConverter() : base(typeof(WpfPageLayout)) {
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			return new StandardValuesCollection(new[] { WpfPageLayout.Portrait, WpfPageLayout.Landscape });
		}
	}
	/// <summary>
	/// Maps and treemaps keep their proportions, so they are not offered Stretch.
	/// </summary>
	public class ExportSizeModeFilterConverter : EnumConverter {
		public ExportSizeModeFilterConverter() : base(typeof(WpfExportSizeMode)) {
		}
		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
			return new StandardValuesCollection(new[] { WpfExportSizeMode.None, WpfExportSizeMode.Zoom });
		}
	}
}
