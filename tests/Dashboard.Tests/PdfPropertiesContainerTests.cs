/*
 * Tests how the PDF export options dialog moves values between the control's stored options and
 * its own fields. Each test builds a DashboardControl, wraps it in a view model, and makes an
 * ExportViewModel in Pdf format around an Element that records exports. Show asks the export model
 * for its options and casts the result to PdfPropertiesContainer. The tests then check four
 * things: values read into the dialog, choices written back on Export, edits dropped by Reset, and
 * fields locked by IsPropertyReadonly.
 */
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Printing;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWpf;
using DevExpress.DashboardWpf.Internal;
using DevExpress.Utils;
using Xunit;

namespace Dashboard.Tests {
	/// <summary>
	/// The PDF options dialog reads the control's stored options and writes the user's choices
	/// back to them.
	/// </summary>
	public class PdfPropertiesContainerTests {
		/// <summary>
		/// Its only job is to set DashboardControl, so the export model reaches
		/// control.PdfExportOptions, which the tests set and check.
		/// </summary>
		class DashboardViewModel : DashboardViewModelXpf {
			public DashboardViewModel(DashboardControl control) {
				DashboardControl = control;
			}
		}
		/// <summary>
		/// The exported item: its title is always "Sales", each ExportTo call's four arguments go
		/// into Exports, and its PDF property list is whatever Properties holds.
		/// </summary>
		class Element : BaseViewModelXpf {
			/// <summary>
			/// A mutable public field, so a test can swap in the grid or chart list later. The lock
			/// checks below change right after such a swap.
			/// </summary>
			public IList<string> Properties = PdfPropertiesContainer.ExportToPdfDashboardOptions;
			public readonly List<object[]> Exports = new List<object[]>();
			public override string ExportTitle { get { return "Sales"; } }
			public override void ExportTo(DashboardExportFormat format, string fileName, IDashboardExportOptions options, string caption) {
				Exports.Add(new object[] { format, fileName, options, caption });
			}
			public override IList<string> GetPdfProperties() { return Properties; }
			public override IList<string> GetExcelProperties() { return ExcelPropertiesContainer.ExportToExcelItemOptions; }
		}
		readonly DashboardControl control = new DashboardControl();
		readonly Element element = new Element();
		readonly ExportViewModel export;
		public PdfPropertiesContainerTests() {
			// The Pdf format makes ShowOptions produce the PdfPropertiesContainer that Show casts
			// to.
			export = new ExportViewModel(new DashboardViewModel(control)) { ElementModel = element, ExportFormat = DashboardExportFormat.Pdf };
		}
		/// <summary>
		/// Every call runs ShowOptions again, so the dialog it returns reflects the options as they
		/// are at that moment.
		/// </summary>
		PdfPropertiesContainer Show() {
			export.ShowOptions();
			return (PdfPropertiesContainer)export.Options;
		}

		[Fact]
		public void OptionsAreReadIntoTheDialog() {
			DashboardPdfExportOptions options = control.PdfExportOptions;
			options.PaperKind = PaperKind.A6;
			options.MapSizeMode = MapExportSizeMode.Zoom;
			options.DocumentScaleMode = DashboardExportDocumentScaleMode.AutoFitToPagesWidth;
			PdfPropertiesContainer dialog = Show();
			Assert.Equal("Sales", dialog.Title);
			Assert.True(dialog.ShowTitle);
			Assert.Equal(WpfPaperKind.Letter, dialog.PaperKind);
			Assert.Equal(WpfExportSizeMode.Zoom, dialog.MapSizeMode);
			Assert.Equal(WpfExportDocumentScaleMode.AutoFitToPagesWidth, dialog.DocumentScaleMode);
			Assert.Equal(WpfPageLayout.Auto, dialog.DashboardPageLayout);

			// With automatic layout turned off, the stored PageLayout shows through; while it is
			// on, the dialog shows Auto, as asserted above.
			options.DashboardAutomaticPageLayout = false;
			options.PageLayout = DashboardExportPageLayout.Landscape;
			Assert.Equal(WpfPageLayout.Landscape, Show().DashboardPageLayout);
		}

		[Fact]
		public void ExportWritesTheChoicesBackByNameAndExportsWithThem() {
			PdfPropertiesContainer dialog = Show();
			dialog.PaperKind = WpfPaperKind.A4;
			dialog.ShowTitle = true;
			dialog.DashboardStatePosition = WpfStateExportPosition.SeparatePage;
			dialog.DashboardPageLayout = WpfPageLayout.Landscape;
			export.FileName = "sales.pdf";
			dialog.Export();
			DashboardPdfExportOptions options = control.PdfExportOptions;
			Assert.Equal(PaperKind.A4, options.PaperKind);
			Assert.Equal(DefaultBoolean.True, options.ShowTitle);
			Assert.Equal(DashboardStateExportPosition.SeparatePage, options.DashboardStatePosition);
			Assert.False(options.DashboardAutomaticPageLayout);
			Assert.Equal(DashboardExportPageLayout.Landscape, options.PageLayout);
			// The options passed to ExportTo are the control's own options object, together with
			// FileName and the element's title.
			Assert.Equal(new object[] { DashboardExportFormat.Pdf, "sales.pdf", options, "Sales" }, element.Exports.Single());

			// Choosing Auto sets DashboardAutomaticPageLayout back to true but leaves PageLayout
			// at Landscape. With FileName null, ExportTo is not called again, so Exports still
			// holds one entry.
			dialog.DashboardPageLayout = WpfPageLayout.Auto;
			export.FileName = null;
			dialog.Export();
			Assert.True(options.DashboardAutomaticPageLayout);
			Assert.Equal(DashboardExportPageLayout.Landscape, options.PageLayout);
			Assert.Single(element.Exports);
		}

		[Fact]
		public void ResetDropsTheEditsOfTheDialog() {
			PdfPropertiesContainer dialog = Show();
			dialog.PaperKind = WpfPaperKind.A3;
			// Reset puts a new container into export.Options, read afresh from the stored options,
			// so the unsaved A3 is gone.
			dialog.Reset();
			Assert.NotSame(dialog, export.Options);
			Assert.Equal(WpfPaperKind.Letter, ((PdfPropertiesContainer)export.Options).PaperKind);
		}

		[Fact]
		public void FieldsAreLockedWhileTheirChoiceIsOff() {
			PdfPropertiesContainer dialog = Show();
			dialog.ShowTitle = false;
			Assert.True(dialog.IsPropertyReadonly("Title"));
			dialog.ShowTitle = true;
			Assert.False(dialog.IsPropertyReadonly("Title"));

			// DashboardStatePosition stays locked until ExportFilters is on.
			Assert.True(dialog.IsPropertyReadonly("DashboardStatePosition"));
			dialog.ExportFilters = true;
			Assert.False(dialog.IsPropertyReadonly("DashboardStatePosition"));

			// UseScaleFactor unlocks ScaleFactor and locks AutoFitPageCount, the setting for the
			// other scale mode.
			dialog.DocumentScaleMode = WpfExportDocumentScaleMode.UseScaleFactor;
			Assert.False(dialog.IsPropertyReadonly("ScaleFactor"));
			Assert.True(dialog.IsPropertyReadonly("AutoFitPageCount"));

			// GridFitToPageWidth alone does not lock DocumentScaleMode; it does once the element
			// offers the grid property list. With the chart list, ChartPageLayout set to Auto
			// locks it as well.
			dialog.GridFitToPageWidth = true;
			Assert.False(dialog.IsPropertyReadonly("DocumentScaleMode"));
			element.Properties = PdfPropertiesContainer.ExportToPdfGridOptions;
			Assert.True(dialog.IsPropertyReadonly("DocumentScaleMode"));
			element.Properties = PdfPropertiesContainer.ExportToPdfChartOptions;
			dialog.ChartPageLayout = WpfPageLayout.Auto;
			Assert.True(dialog.IsPropertyReadonly("DocumentScaleMode"));
		}
	}
}
