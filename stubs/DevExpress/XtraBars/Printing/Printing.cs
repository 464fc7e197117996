// Stand-in for the DevExpress printing library (DevExpress.XtraPrinting, .Control, .Preview,
// DevExpress.XtraPrintingLinks), written from the way 004's PrintPreviewControl uses it. A plain stand-in:
// the printing system holds the document a link builds from a printable component, and the print control
// shows which component that is; the preview bars are bars with printing commands. Not the vendor's code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraPrinting
{
    public enum PrintingSystemCommand
    {
        None, DocumentMap, Parameters, Find, Customize, Open, Save, Print, PrintDirect, PageSetup, EditPageHF, Scale,
        HandTool, Magnifier, ZoomOut, Zoom, ZoomIn, ShowFirstPage, ShowPrevPage, ShowNextPage, ShowLastPage,
        MultiplePages, FillBackground, Watermark, ExportFile, SendFile, ClosePreview, StopPageBuilding, File, View,
        PageLayout, PageLayoutFacing, PageLayoutContinuous, Background, ExportPdf, ExportHtm, ExportMht, ExportRtf,
        ExportXls, ExportXlsx, ExportCsv, ExportTxt, ExportGraphic, SendPdf, SendMht, SendRtf, SendXls, SendXlsx,
        SendCsv, SendTxt, SendGraphic
    }

    /// <summary>A component that can be printed through a link.</summary>
    public interface IPrintable { }

    /// <summary>Holds the current document: the component a link last built and its page settings.</summary>
    public class PrintingSystem : Component, ISupportInitialize
    {
        public PrintingSystem() { }
        public PrintingSystem(IContainer container) : this() { if (container != null) container.Add(this); }

        public object Document { get; private set; }
        public bool Landscape { get; private set; }
        public PaperKind PaperKind { get; private set; }
        public event EventHandler DocumentChanged;

        public void BeginInit() { }
        public void EndInit() { }

        internal void SetDocument(object component, bool landscape, PaperKind paperKind)
        {
            Document = component; Landscape = landscape; PaperKind = paperKind;
            if (DocumentChanged != null) DocumentChanged(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraPrintingLinks
{
    using DevExpress.XtraPrinting;

    /// <summary>Builds a document from its component into a printing system.</summary>
    public class PrintableComponentLinkBase : Component
    {
        public PrintableComponentLinkBase() { Margins = new Margins(); PaperKind = PaperKind.A4; }
        public PrintableComponentLinkBase(IContainer container) : this() { if (container != null) container.Add(this); }

        public IPrintable Component { get; set; }
        public bool Landscape { get; set; }
        public Margins Margins { get; set; }
        public PaperKind PaperKind { get; set; }
        public PrintingSystem PrintingSystemBase { get; set; }

        public void CreateDocument(PrintingSystem ps)
        {
            (ps ?? PrintingSystemBase).SetDocument(Component, Landscape, PaperKind);
        }
    }
}

namespace DevExpress.XtraPrinting.Control
{
    /// <summary>Shows the printing system's document: the name of the component it was built from.</summary>
    [ToolboxItem(false)]
    public class PrintControl : System.Windows.Forms.Control
    {
        private PrintingSystem printingSystem;

        public PrintControl() { SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true); }

        public bool IsMetric { get; set; }
        public Font TooltipFont { get; set; }
        public PrintingSystem PrintingSystem
        {
            get { return printingSystem; }
            set
            {
                if (printingSystem != null) printingSystem.DocumentChanged -= OnDocumentChanged;
                printingSystem = value;
                if (printingSystem != null) printingSystem.DocumentChanged += OnDocumentChanged;
                Invalidate();
            }
        }

        private void OnDocumentChanged(object sender, EventArgs e) { Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            object doc = printingSystem == null ? null : printingSystem.Document;
            if (doc == null) return;
            var c = doc as System.Windows.Forms.Control;
            string text = c != null && !string.IsNullOrEmpty(c.Name) ? c.Name : doc.GetType().Name;
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    using DevExpress.XtraPrinting.Control;

    public class PreviewBar : Bar { }

    /// <summary>A bar manager bound to a print control.</summary>
    public class PrintBarManager : BarManager
    {
        public PrintBarManager() { }
        public PrintBarManager(IContainer container) : base(container) { }

        public PreviewBar PreviewBar { get; set; }
        public PrintControl PrintControl { get; set; }
    }

    public class PrintPreviewBarItem : BarButtonItem
    {
        public PrintingSystemCommand Command { get; set; }
    }

    public class PrintPreviewBarCheckItem : BarCheckItem
    {
        public PrintingSystemCommand Command { get; set; }
    }

    public class PrintPreviewSubItem : BarSubItem
    {
        public PrintingSystemCommand Command { get; set; }
    }

    public class PrintPreviewStaticItem : BarStaticItem
    {
        public string Type { get; set; }
        public int LeftIndent { get; set; }
        public int RightIndent { get; set; }
    }

    public class ProgressBarEditItem : BarEditItem { }

    public class ZoomBarEditItem : BarEditItem { }

    public class ZoomTrackBarEditItem : BarEditItem
    {
        public int[] Range { get; set; }
    }

    public class PrintPreviewRepositoryItemComboBox : RepositoryItemComboBox { }
}
