/*
 * Holds fixed English display names for the export dialog's enum values, one static string
 * property per value name. Most properties return the value name itself; a few spell it out as
 * spaced words.
 */
namespace DevExpress.DashboardWpf.Tree {
	/// <summary>
	/// Display names of the export dialog's enum values (LocalizedEnums.cs), looked up by the
	/// value name.
	/// </summary>
	public static class PaperKindLocalizer {
		/// <summary>
		/// Property names must equal the enum value names exactly, because lookup goes by that
		/// name.
		/// </summary>
		public static string Letter { get { return "Letter"; } }
		public static string Legal { get { return "Legal"; } }
		public static string Executive { get { return "Executive"; } }
		public static string A5 { get { return "A5"; } }
		public static string A4 { get { return "A4"; } }
		public static string A3 { get { return "A3"; } }
	}
	public static class PageLayoutLocalizer {
		public static string Portrait { get { return "Portrait"; } }
		public static string Landscape { get { return "Landscape"; } }
		public static string Auto { get { return "Auto"; } }
	}
	public static class ExportSizeModeLocalizer {
		public static string None { get { return "None"; } }
		public static string Stretch { get { return "Stretch"; } }
		public static string Zoom { get { return "Zoom"; } }
	}
	public static class ExportDocumentScaleModeLocalizer {
		public static string None { get { return "None"; } }
		/// <summary>
		/// Here the display text differs from the value name, for example UseScaleFactor shows as
		/// "Use Scale Factor".
		/// </summary>
		public static string UseScaleFactor { get { return "Use Scale Factor"; } }
		public static string AutoFitToPagesWidth { get { return "Auto Fit to Page Width"; } }
	}
	/// <summary>
	/// Excel export offers a separate sheet, while the other exports offer a separate page.
	/// </summary>
	public static class StateExcelExportPositionLocalizer {
		public static string Below { get { return "Below"; } }
		public static string SeparateSheet { get { return "Separate Sheet"; } }
	}
	public static class StateExportPositionLocalizer {
		public static string Below { get { return "Below"; } }
		public static string SeparatePage { get { return "Separate Page"; } }
	}
}
