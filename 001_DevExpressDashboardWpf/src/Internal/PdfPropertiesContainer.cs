/*
 * Edits the dashboard control's PDF export options through a property grid and exports the element
 * model to PDF. Initialize copies each option into a WPF-facing property and converts library
 * enums to their Wpf counterparts with ToEnum. The grid edits those properties. Assign converts
 * them back and writes them into the object GetOptions returns. GetProperties comes from the
 * element model and decides which properties are in play; Assign, IsReadonly and GetPageLayout all
 * consult it. Page layout is merged into one value on load and split back on save into automatic
 * flags plus a shared PageLayout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Drawing.Printing;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Localization;
using DevExpress.DashboardExport;
using DevExpress.Mvvm.DataAnnotations;
using ChartExportSizeMode = DevExpress.DashboardCommon.ChartExportSizeMode;
using MapExportSizeMode = DevExpress.DashboardCommon.MapExportSizeMode;
using RangeFilterExportSizeMode = DevExpress.DashboardCommon.RangeFilterExportSizeMode;
using TreemapExportSizeMode = DevExpress.DashboardCommon.TreemapExportSizeMode;
namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// The base class runs the dialog; these overrides supply the PDF options object, the property
	/// list, the read-only rules, the export call and a factory.
	/// </summary>
	public class PdfPropertiesContainer : ExportPropertiesContainerBase<DashboardPdfExportOptions> {
		/// <summary>
		/// Each array names the properties offered for one kind of export target. Every entry
		/// except Title matches a property declared below; Title is inherited. Chart, range filter,
		/// map and treemap use their own layout and size-mode properties, while the image list has
		/// only page, paper and title settings.
		/// </summary>
		public static IList<string>
			ExportToPdfDashboardOptions =
				new[]
				{
					"DashboardPageLayout", "PaperKind", "ShowTitle", "Title", "DocumentScaleMode", "ScaleFactor",
					"AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfPivotOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "PivotPrintHeadersOnEveryPage", "DocumentScaleMode",
					"ScaleFactor", "AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfGridOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "GridPrintHeadersOnEveryPage", "GridFitToPageWidth",
					"DocumentScaleMode", "ScaleFactor", "AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfCardsOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "CardAutoArrangeContent", "DocumentScaleMode", "ScaleFactor",
					"AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfGaugesOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "GaugeAutoArrangeContent", "DocumentScaleMode", "ScaleFactor",
					"AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfPiesOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "PieAutoArrangeContent", "DocumentScaleMode", "ScaleFactor",
					"AutoFitPageCount", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfChartOptions =
				new[]
				{
					"ChartPageLayout", "PaperKind", "ShowTitle", "Title", "ChartSizeMode", "ExportFilters", "ExportParameters",
					"DashboardStatePosition"
				},
			ExportToPdfRangeFilterOptions =
				new[]
				{
					"RangeFilterPageLayout", "PaperKind", "ShowTitle", "Title", "RangeFilterSizeMode", "ExportFilters", "ExportParameters",
					"DashboardStatePosition"
				},
			ExportToPdfMapOptions =
				new[] { "MapPageLayout", "PaperKind", "ShowTitle", "Title", "MapSizeMode", "ExportFilters", "ExportParameters", "DashboardStatePosition" },
			ExportToPdfTreemapOptions =
				new[]
				{
					"TreemapPageLayout", "PaperKind", "ShowTitle", "Title", "TreemapSizeMode", "ExportFilters", "ExportParameters",
					"DashboardStatePosition"
				},
			ExportToPdfImageOptions =
				new[] { "PageLayout", "PaperKind", "ShowTitle", "Title" },
			ExportToPdfBoundImageOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "DocumentScaleMode", "ScaleFactor", "AutoFitPageCount", "ExportFilters",
					"ExportParameters", "DashboardStatePosition"
				},
			ExportToPdfTextBoxOptions =
				new[]
				{
					"PageLayout", "PaperKind", "ShowTitle", "Title", "ExportFilters", "ExportParameters", "DashboardStatePosition"
				};
		/// <summary>
		/// Assign treats the five element-specific layouts differently from PageLayout: Auto
		/// becomes an automatic-layout flag on the options, and any other value overwrites
		/// options.PageLayout.
		/// </summary>
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		[NotifyParentProperty(true)]
		public virtual WpfPageLayout DashboardPageLayout { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[NotifyParentProperty(true)]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfPageLayout ChartPageLayout { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[NotifyParentProperty(true)]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfPageLayout RangeFilterPageLayout { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[NotifyParentProperty(true)]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfPageLayout MapPageLayout { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[NotifyParentProperty(true)]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfPageLayout TreemapPageLayout { get; set; }
		/// <summary>
		/// Only this layout goes through PageLayoutFilterConverter. Assign writes it only when
		/// GetProperties lists "PageLayout".
		/// </summary>
		[DashboardDisplayName(DashboardStringId.PropertyPageLayout, ": ")]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		[TypeConverter(typeof (PageLayoutFilterConverter))]
		public virtual WpfPageLayout PageLayout { get; set; }
		/// <summary>
		/// Loaded through GetPaperKind, which recognises six sizes, but saved with a generic
		/// ToEnum. A stored size outside those six therefore comes back as Letter.
		/// </summary>
		[DashboardDisplayName(DashboardStringId.PropertyPaperKind, ": ")]
		public virtual WpfPaperKind PaperKind { get; set; }
		[DashboardDisplayName(DashboardStringId.ExportMenuShowTitle, ": ")]
		[NotifyParentProperty(true)]
		public virtual bool ShowTitle { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyDocumentScaleMode, ": ")]
		[NotifyParentProperty(true)]
		public virtual WpfExportDocumentScaleMode DocumentScaleMode { get; set; }
		/// <summary>
		/// IsReadonly allows editing only while DocumentScaleMode is UseScaleFactor.
		/// </summary>
		[PropertyGridEditor(TemplateKey = "Numeric")]
		[DashboardDisplayName(DashboardStringId.PropertyScaleFactor, ": ")]
		public virtual float ScaleFactor { get; set; }
		/// <summary>
		/// IsReadonly allows editing only while DocumentScaleMode is AutoFitToPagesWidth.
		/// </summary>
		[PropertyGridEditor(TemplateKey = "Numeric")]
		[DashboardDisplayName(DashboardStringId.PropertyAutoFitPageCount, ": ")]
		public virtual int AutoFitPageCount { get; set; }
		/// <summary>
		/// DashboardStatePosition becomes read-only when this flag and ExportFilters are both
		/// false.
		/// </summary>
		[NotifyParentProperty(true)]
		[DashboardDisplayName(DashboardStringId.PropertyExportParameters, ": ", "Include ")]
		public virtual bool ExportParameters { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyExportFilters, ": ", "Include ")]
		[NotifyParentProperty(true)]
		public virtual bool ExportFilters { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyDashboardStatePosition, ": ")]
		public virtual WpfStateExportPosition DashboardStatePosition { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyPivotPrintHeadersOnEveryPage, ": ")]
		public virtual bool PivotPrintHeadersOnEveryPage { get; set; }
		/// <summary>
		/// Uses the same display-name string as PivotPrintHeadersOnEveryPage, so grid and pivot
		/// lists show the same label.
		/// </summary>
		[DashboardDisplayName(DashboardStringId.PropertyPivotPrintHeadersOnEveryPage, ": ")]
		public virtual bool GridPrintHeadersOnEveryPage { get; set; }
		/// <summary>
		/// When GridFitToPageWidth is in the current list and set to true, IsReadonly locks
		/// DocumentScaleMode.
		/// </summary>
		[NotifyParentProperty(true)]
		[DashboardDisplayName(DashboardStringId.PropertyGridFitToPageWidth, ": ")]
		public virtual bool GridFitToPageWidth { get; set; }
		/// <summary>
		/// The treemap and map size modes go through ExportSizeModeFilterConverter; the chart and
		/// range filter size modes have no converter.
		/// </summary>
		[TypeConverter(typeof (ExportSizeModeFilterConverter))]
		[DashboardDisplayName(DashboardStringId.PropertySizeMode, ": ")]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfExportSizeMode TreemapSizeMode { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertySizeMode, ": ")]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfExportSizeMode RangeFilterSizeMode { get; set; }
		[TypeConverter(typeof (ExportSizeModeFilterConverter))]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		[DashboardDisplayName(DashboardStringId.PropertySizeMode, ": ")]
		public virtual WpfExportSizeMode MapSizeMode { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertySizeMode, ": ")]
		[PropertyGridEditor(TemplateKey = "RadioList")]
		public virtual WpfExportSizeMode ChartSizeMode { get; set; }
		/// <summary>
		/// When an auto-arrange flag in the current list is true, IsReadonly locks
		/// DocumentScaleMode.
		/// </summary>
		[DashboardDisplayName(DashboardStringId.PropertyAutoSize, ": ")]
		[NotifyParentProperty(true)]
		public virtual bool PieAutoArrangeContent { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyAutoSize, ": ")]
		[NotifyParentProperty(true)]
		public virtual bool GaugeAutoArrangeContent { get; set; }
		[DashboardDisplayName(DashboardStringId.PropertyAutoSize, ": ")]
		[NotifyParentProperty(true)]
		public virtual bool CardAutoArrangeContent { get; set; }
		protected override string Caption {
			get {
				// The localized PDF-saving title, a dash, then the current Title; for a Title of
				// "Sales" the caption ends in " - Sales".
				return string.Format("{0} - {1}", WpfDashboardLocalizer.Instance.GetString(DashboardStringId.EditingFieldSavingToPdfDialogTitle), this.Title);
			}
		}
		public PdfPropertiesContainer(ExportViewModel model)
			: base(model) {
		}
		/// <summary>
		/// The base initialization runs before the options are copied in.
		/// </summary>
		protected override void Initialize() {
			base.Initialize();
			DashboardPdfExportOptions options = GetOptions();
			GridFitToPageWidth = options.GridFitToPageWidth;
			ExportParameters = options.ExportParameters;
			ExportFilters = options.ExportFilters;
			// Enum options are converted with ToEnum so the grid edits Wpf enum types rather than
			// the library's own.
			TreemapSizeMode = options.TreemapSizeMode.ToEnum<TreemapExportSizeMode, WpfExportSizeMode>();
			RangeFilterSizeMode = options.RangeFilterSizeMode.ToEnum<RangeFilterExportSizeMode, WpfExportSizeMode>();
			PivotPrintHeadersOnEveryPage = options.PivotPrintHeadersOnEveryPage;
			PieAutoArrangeContent = options.PieAutoArrangeContent;
			MapSizeMode = options.MapSizeMode.ToEnum<DevExpress.DashboardCommon.MapExportSizeMode, WpfExportSizeMode>();
			GridPrintHeadersOnEveryPage = options.GridPrintHeadersOnEveryPage;
			GaugeAutoArrangeContent = options.GaugeAutoArrangeContent;
			ChartSizeMode = options.ChartSizeMode.ToEnum<ChartExportSizeMode, WpfExportSizeMode>();
			CardAutoArrangeContent = options.CardAutoArrangeContent;
			DashboardStatePosition = options.DashboardStatePosition.ToEnum<DashboardStateExportPosition, WpfStateExportPosition>();
			// Any value other than False, including DefaultBoolean.Default, loads as true.
			ShowTitle = options.ShowTitle != DevExpress.Utils.DefaultBoolean.False;
			AutoFitPageCount = options.AutoFitPageCount;
			ScaleFactor = options.ScaleFactor;
			DocumentScaleMode = options.DocumentScaleMode.ToEnum<DashboardExportDocumentScaleMode, WpfExportDocumentScaleMode>();
			// GetPaperKind maps unknown sizes to Letter, so the grid always shows one of the six
			// Wpf paper kinds.
			PaperKind = GetPaperKind(options.PaperKind);
			// All six layout properties get the same value from GetPageLayout, so whichever layout
			// the current list shows starts out consistent with the options.
			DashboardPageLayout = GetPageLayout(options);
			ChartPageLayout = GetPageLayout(options);
			RangeFilterPageLayout = GetPageLayout(options);
			MapPageLayout = GetPageLayout(options);
			TreemapPageLayout = GetPageLayout(options);
			PageLayout = GetPageLayout(options);
		}
		/// <summary>
		/// Writes every edited value back into the object GetOptions returns. The export reflects
		/// grid edits only after this has run.
		/// </summary>
		protected override void Assign() {
			DashboardPdfExportOptions options = GetOptions();
			options.GridFitToPageWidth = GridFitToPageWidth;
			options.ExportParameters = ExportParameters;
			options.ExportFilters = ExportFilters;
			options.TreemapSizeMode = TreemapSizeMode.ToEnum<WpfExportSizeMode, TreemapExportSizeMode>();
			options.RangeFilterSizeMode = RangeFilterSizeMode.ToEnum<WpfExportSizeMode, RangeFilterExportSizeMode>();
			options.PivotPrintHeadersOnEveryPage = PivotPrintHeadersOnEveryPage;
			options.PieAutoArrangeContent = PieAutoArrangeContent;
			options.MapSizeMode = MapSizeMode.ToEnum<WpfExportSizeMode, DevExpress.DashboardCommon.MapExportSizeMode>();
			options.GridPrintHeadersOnEveryPage = GridPrintHeadersOnEveryPage;
			options.GaugeAutoArrangeContent = GaugeAutoArrangeContent;
			options.ChartSizeMode = ChartSizeMode.ToEnum<WpfExportSizeMode, DevExpress.DashboardCommon.ChartExportSizeMode>();
			options.CardAutoArrangeContent = CardAutoArrangeContent;
			options.DashboardStatePosition = DashboardStatePosition.ToEnum<WpfStateExportPosition, DashboardStateExportPosition>();
			// Always writes an explicit True or False, so a Default read by Initialize is saved as
			// True.
			options.ShowTitle = ShowTitle ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
			options.AutoFitPageCount = AutoFitPageCount;
			options.ScaleFactor = ScaleFactor;
			options.DocumentScaleMode = DocumentScaleMode.ToEnum<WpfExportDocumentScaleMode, DashboardExportDocumentScaleMode>();
			// Uses a generic ToEnum rather than reversing GetPaperKind.
			options.PaperKind = PaperKind.ToEnum<WpfPaperKind, System.Drawing.Printing.PaperKind>();
			// Layout is written in a fixed order: plain PageLayout first, then each
			// element-specific layout. Any later block that is not Auto overwrites
			// options.PageLayout, so if a list held several layout names, the last such block here
			// would win.
			if(GetProperties().Contains("PageLayout")) {
				options.PageLayout = PageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
			}
			// For Auto, only the automatic flag is set and options.PageLayout keeps its previous
			// value.
			if(GetProperties().Contains("DashboardPageLayout")) {
				options.DashboardAutomaticPageLayout = DashboardPageLayout == WpfPageLayout.Auto;
				if(!options.DashboardAutomaticPageLayout) {
					options.PageLayout = DashboardPageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
				}
			}
			if(GetProperties().Contains("MapPageLayout")) {
				options.MapAutomaticPageLayout = MapPageLayout == WpfPageLayout.Auto;
				if(!options.MapAutomaticPageLayout) {
					options.PageLayout = MapPageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
				}
			}
			// Example: with ChartPageLayout listed and set to Landscape, ChartAutomaticPageLayout
			// becomes false and options.PageLayout becomes Landscape. Set to Auto, only the flag
			// changes to true.
			if(GetProperties().Contains("ChartPageLayout")) {
				options.ChartAutomaticPageLayout = ChartPageLayout == WpfPageLayout.Auto;
				if(!options.ChartAutomaticPageLayout) {
					options.PageLayout = ChartPageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
				}
			}
			if(GetProperties().Contains("RangeFilterPageLayout")) {
				options.RangeFilterAutomaticPageLayout = RangeFilterPageLayout == WpfPageLayout.Auto;
				if(!options.RangeFilterAutomaticPageLayout) {
					options.PageLayout = RangeFilterPageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
				}
			}
			if(GetProperties().Contains("TreemapPageLayout")) {
				options.TreemapAutomaticPageLayout = TreemapPageLayout == WpfPageLayout.Auto;
				if(!options.TreemapAutomaticPageLayout) {
					options.PageLayout = TreemapPageLayout.ToEnum<WpfPageLayout, DashboardExportPageLayout>();
				}
			}
		}
		/// <summary>
		/// Every read and write in this class goes to the dashboard control's PdfExportOptions,
		/// reached through the view model.
		/// </summary>
		protected override DashboardPdfExportOptions GetOptions() {
			return DashboardViewModel.DashboardControl.PdfExportOptions;
		}
		/// <summary>
		/// Builds the save-dialog file filter for PDF from the current options.
		/// </summary>
		protected override string GetSaveDialogFilters() {
			return FileFiltersBase.GetFileFilters(DashboardExportFormat.Pdf, null, GetOptions(), null);
		}
		/// <summary>
		/// Exports to the chosen file using the current options and Title. Grid edits reach those
		/// options only once Assign has run.
		/// </summary>
		protected override void PerformExport(string fileName) {
			ElementModel.ExportTo(DashboardExportFormat.Pdf, fileName, GetOptions(), Title);
		}
		/// <summary>
		/// Called on every check in Assign, IsReadonly and GetPageLayout, so those methods follow
		/// whatever the element model currently returns.
		/// </summary>
		protected override IList<string> GetProperties() {
			return ElementModel.GetPdfProperties();
		}
		/// <summary>
		/// Returns true to lock a property. Title, DashboardStatePosition, ScaleFactor and
		/// AutoFitPageCount each depend on one or two other values. For DocumentScaleMode, the
		/// first controlling property found in the current list decides, checked in the order pie,
		/// card, gauge, grid fit, treemap, range filter, map, chart. Any other name, or
		/// DocumentScaleMode with none of these listed, stays editable.
		/// </summary>
		protected override bool IsReadonly(string propertyName) {
			if(propertyName == "Title") {
				return !ShowTitle;
			}
			if(propertyName == "DashboardStatePosition") {
				// Example: ExportFilters false with ExportParameters true leaves the position
				// editable; both false locks it.
				return !ExportFilters && !ExportParameters;
			}
			if(propertyName == "ScaleFactor") {
				// In every scale mode other than UseScaleFactor, the factor is locked.
				return !(DocumentScaleMode == WpfExportDocumentScaleMode.UseScaleFactor);
			}
			if(propertyName == "AutoFitPageCount") {
				return !(DocumentScaleMode == WpfExportDocumentScaleMode.AutoFitToPagesWidth);
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("PieAutoArrangeContent")) {
				return PieAutoArrangeContent;
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("CardAutoArrangeContent")){
				return CardAutoArrangeContent;
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("GaugeAutoArrangeContent")) {
				return GaugeAutoArrangeContent;
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("GridFitToPageWidth")) {
				return GridFitToPageWidth;
			}
			// For items whose layout can be automatic, choosing Auto locks the scale mode.
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("TreemapPageLayout")) {
				return TreemapPageLayout == WpfPageLayout.Auto;
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("RangeFilterPageLayout")) {
				return RangeFilterPageLayout == WpfPageLayout.Auto;
			}
			if(propertyName == "DocumentScaleMode" && GetProperties().Contains("MapPageLayout")) {
				return MapPageLayout == WpfPageLayout.Auto;
			}
			// The final check also covers the chart, and it returns false for any property name
			// not handled above.
			return propertyName == "DocumentScaleMode" && GetProperties().Contains("ChartPageLayout") && ChartPageLayout == WpfPageLayout.Auto;
		}
		/// <summary>
		/// Merges the options into one layout value. The result is Auto if any listed
		/// element-specific layout has its automatic flag set (checked in the order dashboard,
		/// treemap, range filter, map, chart); otherwise Landscape for any PageLayout other than
		/// Portrait; otherwise Portrait. Flags for layouts not in the list are ignored. Example: a
		/// chart list with ChartAutomaticPageLayout false and PageLayout Portrait yields Portrait.
		/// </summary>
		WpfPageLayout GetPageLayout(DashboardPdfExportOptions options) {
			if(GetProperties().Contains("DashboardPageLayout") && options.DashboardAutomaticPageLayout) {
				return WpfPageLayout.Auto;
			}
			if(GetProperties().Contains("TreemapPageLayout") && options.TreemapAutomaticPageLayout) {
				return WpfPageLayout.Auto;
			}
			if(GetProperties().Contains("RangeFilterPageLayout") && options.RangeFilterAutomaticPageLayout) {
				return WpfPageLayout.Auto;
			}
			if(GetProperties().Contains("MapPageLayout") && options.MapAutomaticPageLayout) {
				return WpfPageLayout.Auto;
			}
			if(GetProperties().Contains("ChartPageLayout") && options.ChartAutomaticPageLayout) {
				return WpfPageLayout.Auto;
			}
			if(options.PageLayout != DashboardExportPageLayout.Portrait) {
				return WpfPageLayout.Landscape;
			}
			return WpfPageLayout.Portrait;
		}
		/// <summary>
		/// Maps Letter, Legal, Executive, A5, A4 and A3 one to one. Every other PaperKind, Custom
		/// included, falls back to Letter.
		/// </summary>
		WpfPaperKind GetPaperKind(System.Drawing.Printing.PaperKind option) {
			switch(option) {
				case System.Drawing.Printing.PaperKind.Letter:
					return WpfPaperKind.Letter;
				case System.Drawing.Printing.PaperKind.Legal:
					return WpfPaperKind.Legal;
				case System.Drawing.Printing.PaperKind.Executive:
					return WpfPaperKind.Executive;
				case System.Drawing.Printing.PaperKind.A5:
					return WpfPaperKind.A5;
				case System.Drawing.Printing.PaperKind.A4:
					return WpfPaperKind.A4;
				case System.Drawing.Printing.PaperKind.A3:
					return WpfPaperKind.A3;
				default:
					return WpfPaperKind.Letter;
			}
		}
		/// <summary>
		/// Creates a new container of this type over the given view model.
		/// </summary>
		protected override object Create(ExportViewModel model) {
			return new PdfPropertiesContainer(model);
		}
	}
}
