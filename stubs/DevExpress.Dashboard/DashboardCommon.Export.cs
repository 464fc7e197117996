// Stand-in for the outside dashboard library's export options (DevExpress.DashboardCommon and
// DevExpress.DashboardExport), written from the calls that 001_DevExpressDashboardWpf makes.
using System;
using System.Drawing.Printing;
using DevExpress.Utils;

namespace DevExpress.DashboardCommon {
	public interface IDashboardExportOptions {
	}
	/// <summary>
	/// Pdf is another name for PDF.
	/// </summary>
	public enum DashboardExportFormat { PDF, Image, Excel, Pdf = PDF }
	public enum DashboardExportMode { SingleItem, EntireDashboard }
	public enum DashboardExportPageLayout { Portrait, Landscape }
	public enum DashboardExportDocumentScaleMode { None, UseScaleFactor, AutoFitToPagesWidth }
	public enum DashboardStateExportPosition { Below, SeparatePage }
	public enum ChartExportSizeMode { None, Stretch, Zoom }
	public enum MapExportSizeMode { None, Stretch, Zoom }
	public enum RangeFilterExportSizeMode { None, Stretch, Zoom }
	public enum TreemapExportSizeMode { None, Stretch, Zoom }
	public class DashboardPdfExportOptions : IDashboardExportOptions {
		public DashboardExportPageLayout PageLayout { get; set; }
		public PaperKind PaperKind { get; set; } = PaperKind.Letter;
		public DefaultBoolean ShowTitle { get; set; } = DefaultBoolean.Default;
		public DashboardExportDocumentScaleMode DocumentScaleMode { get; set; }
		public float ScaleFactor { get; set; } = 1;
		public int AutoFitPageCount { get; set; } = 1;
		public bool ExportFilters { get; set; }
		public bool ExportParameters { get; set; }
		public DashboardStateExportPosition DashboardStatePosition { get; set; }
		public bool DashboardAutomaticPageLayout { get; set; } = true;
		public bool ChartAutomaticPageLayout { get; set; } = true;
		public bool MapAutomaticPageLayout { get; set; } = true;
		public bool RangeFilterAutomaticPageLayout { get; set; } = true;
		public bool TreemapAutomaticPageLayout { get; set; } = true;
		public ChartExportSizeMode ChartSizeMode { get; set; }
		public MapExportSizeMode MapSizeMode { get; set; }
		public RangeFilterExportSizeMode RangeFilterSizeMode { get; set; }
		public TreemapExportSizeMode TreemapSizeMode { get; set; }
		public bool GridFitToPageWidth { get; set; }
		public bool GridPrintHeadersOnEveryPage { get; set; }
		public bool PivotPrintHeadersOnEveryPage { get; set; }
		public bool CardAutoArrangeContent { get; set; }
		public bool GaugeAutoArrangeContent { get; set; }
		public bool PieAutoArrangeContent { get; set; }
	}
}
namespace DevExpress.DashboardExport {
	using DevExpress.DashboardCommon;

	public static class FileFiltersBase {
		/// <summary>
		/// The save dialog filter for the format's files.
		/// </summary>
		public static string GetFileFilters(DashboardExportFormat format, object imageOptions, IDashboardExportOptions options, object excelOptions) {
			switch(format) {
				case DashboardExportFormat.PDF:
					return "PDF Files (*.pdf)|*.pdf";
				case DashboardExportFormat.Image:
					return "PNG Files (*.png)|*.png";
				default:
					return "Excel Files (*.xlsx)|*.xlsx";
			}
		}
	}
	public static class EnumExtensions {
		/// <summary>
		/// Converts between two enums by member name, since their numbers need not match.
		/// </summary>
		public static TTo ToEnum<TFrom, TTo>(this TFrom value) where TFrom : struct where TTo : struct {
			return (TTo)Enum.Parse(typeof(TTo), value.ToString());
		}
	}
}
namespace DevExpress.Utils {
	public enum DefaultBoolean { True, False, Default }
}
namespace DevExpress.XtraPrinting {
	/// <summary>
	/// A component that the printing system can print.
	/// </summary>
	public interface IPrintable {
	}
}
