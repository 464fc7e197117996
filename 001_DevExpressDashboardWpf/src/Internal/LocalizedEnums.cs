/*
 * Each enum lists WPF choices for export and print options: paper kind, page layout, size mode,
 * document scale mode, and where state goes in Excel or page output. Every member carries a
 * DataAnnotations Display attribute whose ResourceType points at a localizer class, so UI that
 * reads the attribute shows localized text instead of the member name.
 */
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardWpf.Tree;
using System.ComponentModel.DataAnnotations;


namespace DevExpress.DashboardWpf.Internal {
    /// <exclude/>
    public enum WpfPaperKind {
        /// <summary>
        /// With ResourceType set, DisplayAttribute.GetName reads a public static property named by
        /// Name on PaperKindLocalizer, so each Name must match such a property.
        /// </summary>
        [Display(Name = "Letter", ResourceType = typeof(PaperKindLocalizer))]
        Letter,
        [Display(Name = "Legal", ResourceType = typeof(PaperKindLocalizer))]
        Legal,
        [Display(Name = "Executive", ResourceType = typeof(PaperKindLocalizer))]
        Executive,
        [Display(Name = "A5", ResourceType = typeof(PaperKindLocalizer))]
        A5,
        [Display(Name = "A4", ResourceType = typeof(PaperKindLocalizer))]
        A4,
        [Display(Name = "A3", ResourceType = typeof(PaperKindLocalizer))]
        A3,
    }
    /// <exclude/>
    public enum WpfPageLayout {
        /// <summary>
        /// Members have implicit values starting at 0 (Portrait 0, Landscape 1, Auto 2), so
        /// reordering them changes their numeric values.
        /// </summary>
        [Display(Name="Portrait",ResourceType=typeof(PageLayoutLocalizer))]
        Portrait,
        [Display(Name = "Landscape", ResourceType = typeof(PageLayoutLocalizer))]
        Landscape,
        [Display(Name = "Auto", ResourceType = typeof(PageLayoutLocalizer))]
        Auto,
    }
    /// <exclude/>
    public enum WpfExportSizeMode {
        [Display(Name = "None", ResourceType = typeof(ExportSizeModeLocalizer))]
        None,
        [Display(Name = "Stretch", ResourceType = typeof(ExportSizeModeLocalizer))]
        Stretch,
        [Display(Name = "Zoom", ResourceType = typeof(ExportSizeModeLocalizer))]
        Zoom
    }
    /// <exclude/>
    public enum WpfExportDocumentScaleMode {
        /// <summary>
        /// Names here must match properties on ExportDocumentScaleModeLocalizer, not on the
        /// size-mode localizer used above.
        /// </summary>
        [Display(Name = "None", ResourceType = typeof(ExportDocumentScaleModeLocalizer))]
        None,
        [Display(Name = "UseScaleFactor", ResourceType = typeof(ExportDocumentScaleModeLocalizer))]
        UseScaleFactor,
        [Display(Name = "AutoFitToPagesWidth", ResourceType = typeof(ExportDocumentScaleModeLocalizer))]
        AutoFitToPagesWidth
    }
    /// <exclude/>
    public enum WpfStateExcelExportPosition {
        /// <summary>
        /// The Excel variant offers a separate sheet, while WpfStateExportPosition below offers a
        /// separate page.
        /// </summary>
        [Display(Name = "Below", ResourceType = typeof(StateExcelExportPositionLocalizer))]
        Below,
        [Display(Name = "SeparateSheet", ResourceType = typeof(StateExcelExportPositionLocalizer))]
        SeparateSheet
    }
    /// <exclude/>
    public enum WpfStateExportPosition {
        [Display(Name = "Below", ResourceType = typeof(StateExportPositionLocalizer))]
        Below,
        [Display(Name = "SeparatePage", ResourceType = typeof(StateExportPositionLocalizer))]
        SeparatePage
    }
}
