/*
 * Shows any IPrintable in a preview pane with a toolbar and a status bar. Print hands the
 * component to printLink, which builds the document into printingSystem. printControl shows that
 * document because it shares the same printingSystem, and the bar buttons send
 * PrintingSystemCommand values through printBarManager. ShowAsView places the pane in an IViewForm
 * unless the form already reports this control's ViewContext.
 */
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Control;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraPrintingLinks;
using System.Drawing.Printing;

namespace qualenix
{
    public class PrintPreviewControl : ViewControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Links the bars, the editors and printControl, so that each PrintPreviewBarItem runs its
        /// Command against the document shown.
        /// </summary>
        private PrintBarManager printBarManager;
        private PreviewBar previewBar;
        private PrintPreviewBarItem biDocumentMap;
        private PrintPreviewBarItem biParameters;
        private PrintPreviewBarItem biSearch;
        private PrintPreviewBarItem biCustomize;
        private PrintPreviewBarItem biOpen;
        private PrintPreviewBarItem biSave;
        private PrintPreviewBarItem biPrint;
        private PrintPreviewBarItem biQuickPrint;
        private PrintPreviewBarItem biPageSetup;
        private PrintPreviewBarItem biEditHeaderAndFooter;
        private PrintPreviewBarItem biScale;
        private PrintPreviewBarItem biHandTool;
        private PrintPreviewBarItem biMagnifier;
        private PrintPreviewBarItem biZoomOut;
        private ZoomBarEditItem biZoom;
        private PrintPreviewRepositoryItemComboBox comboBoxZoom;
        private PrintPreviewBarItem biZoomIn;
        private PrintPreviewBarItem biShowFirstPage;
        private PrintPreviewBarItem biShowPreviousPage;
        private PrintPreviewBarItem biShowNextPage;
        private PrintPreviewBarItem biShowLastPage;
        private PrintPreviewBarItem biMultiplePages;
        private PrintPreviewBarItem biBackgroundColor;
        private PrintPreviewBarItem biWatermark;
        private PrintPreviewBarItem biExportDocument;
        private PrintPreviewBarItem biSendViaEMail;
        private PrintPreviewBarItem biClosePreview;
        private PreviewBar statusBar;
        private PrintPreviewStaticItem printPreviewStaticItem1;
        private BarStaticItem barStaticItem1;
        private ProgressBarEditItem biProgress;
        private DevExpress.XtraEditors.Repository.RepositoryItemProgressBar repositoryItemProgressBar;
        private PrintPreviewBarItem biStopPageBuilding;
        private BarButtonItem barButtonItem1;
        private PrintPreviewStaticItem biZoomFactor;
        private ZoomTrackBarEditItem biZoomTrack;
        private DevExpress.XtraEditors.Repository.RepositoryItemZoomTrackBar repositoryItemZoomTrackBar;
        private PrintPreviewSubItem biFile;
        private PrintPreviewSubItem biView;
        private PrintPreviewSubItem biPageLayout;
        private PrintPreviewBarItem biPageLayoutFacing;
        private PrintPreviewBarItem biPageLayoutContinuous;
        private BarToolbarsListItem barToolbarsListItem1;
        private PrintPreviewSubItem printPreviewSubItem3;
        private BarDockControl barDockControlTop;
        private BarDockControl barDockControlBottom;
        private BarDockControl barDockControlLeft;
        private BarDockControl barDockControlRight;
        private PrintControl printControl;
        private PrintPreviewBarCheckItem biExportPdf;
        private PrintPreviewBarCheckItem biExportHtm;
        private PrintPreviewBarCheckItem biExportMht;
        private PrintPreviewBarCheckItem biExportRtf;
        private PrintPreviewBarCheckItem biExportXls;
        private PrintPreviewBarCheckItem biExportXlsx;
        private PrintPreviewBarCheckItem biExportCsv;
        private PrintPreviewBarCheckItem biExportTxt;
        private PrintPreviewBarCheckItem biExportGraphic;
        private PrintPreviewBarCheckItem biSendPdf;
        private PrintPreviewBarCheckItem biSendMht;
        private PrintPreviewBarCheckItem biSendRtf;
        private PrintPreviewBarCheckItem biSendXls;
        private PrintPreviewBarCheckItem biSendXlsx;
        private PrintPreviewBarCheckItem biSendCsv;
        private PrintPreviewBarCheckItem biSendTxt;
        private PrintPreviewBarCheckItem biSendGraphic;
        /// <summary>
        /// Shared by printControl for display and by printLink for building, so a document built by
        /// the link appears in the preview.
        /// </summary>
        private DevExpress.XtraPrinting.PrintingSystem printingSystem;
        /// <summary>
        /// Prints landscape on A4 with margins of 1. Its Component is replaced on every Print call.
        /// </summary>
        private DevExpress.XtraPrintingLinks.PrintableComponentLinkBase printLink;

        // Overridden
        public override int ImageIndex
        {
            get { return Images.GetImageIndex(Icons.PrintPreview); }
        }
        public override string ControlType
        {
            get { return "Предварительный просмотр"; }
        }

        public PrintPreviewControl()
        {
            // InitializeComponent sets the skin name to "Caramel". The next line must run after
            // it, or Common.SkinName would be overwritten.
            InitializeComponent();
            // LookAndFeel
            this.LookAndFeel.SkinName = Common.SkinName;
        }

        public void Print(DevExpress.XtraPrinting.IPrintable printableControl)
        {
            // The component has to be assigned before CreateDocument. Each call rebuilds the
            // document from the new component, and it replaces what was shown before.
            printLink.Component = printableControl;
            printLink.CreateDocument(printingSystem);
        }

        public void ShowAsView(IViewForm viewForm)
        {
            // Uses the empty string as the key both here and in AddControl, so the check and the
            // add look up the same entry.
            if (viewForm.containsView(string.Empty, this.ViewContext))
            { return; }
            viewForm.AddControl(string.Empty, this);
        }
        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose returns here, so the components container is not disposed a
            // second time.
            if (this.IsDisposed) return;
            base.Dispose(disposing);
            // Owned components are released only on the disposing path, not when this is reached
            // with disposing false.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Bar item Ids run from 0 to 56, and MaxItemId is 57. A new item needs Id 57 and MaxItemId
        /// 58. Export check items share GroupIndex 2 and send check items share GroupIndex 1, so
        /// one format in each group is checked, PDF at the start. The page layout items share
        /// GroupIndex 100. BeginInit and EndInit bracket the setup, so the bar manager, editors and
        /// printing system apply their settings together at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintPreviewControl));
            this.printBarManager = new DevExpress.XtraPrinting.Preview.PrintBarManager(this.components);
            this.previewBar = new DevExpress.XtraPrinting.Preview.PreviewBar();
            this.biDocumentMap = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biParameters = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biSearch = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biCustomize = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biOpen = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biSave = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biPrint = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biQuickPrint = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biPageSetup = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biEditHeaderAndFooter = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biScale = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biHandTool = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biMagnifier = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biZoomOut = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biZoom = new DevExpress.XtraPrinting.Preview.ZoomBarEditItem();
            this.comboBoxZoom = new DevExpress.XtraPrinting.Preview.PrintPreviewRepositoryItemComboBox();
            this.biZoomIn = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biShowFirstPage = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biShowPreviousPage = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biShowNextPage = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biShowLastPage = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biMultiplePages = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biBackgroundColor = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biWatermark = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biExportDocument = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biSendViaEMail = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biClosePreview = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.statusBar = new DevExpress.XtraPrinting.Preview.PreviewBar();
            this.printPreviewStaticItem1 = new DevExpress.XtraPrinting.Preview.PrintPreviewStaticItem();
            this.barStaticItem1 = new DevExpress.XtraBars.BarStaticItem();
            this.biProgress = new DevExpress.XtraPrinting.Preview.ProgressBarEditItem();
            this.repositoryItemProgressBar = new DevExpress.XtraEditors.Repository.RepositoryItemProgressBar();
            this.biStopPageBuilding = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.barButtonItem1 = new DevExpress.XtraBars.BarButtonItem();
            this.biZoomFactor = new DevExpress.XtraPrinting.Preview.PrintPreviewStaticItem();
            this.biZoomTrack = new DevExpress.XtraPrinting.Preview.ZoomTrackBarEditItem();
            this.repositoryItemZoomTrackBar = new DevExpress.XtraEditors.Repository.RepositoryItemZoomTrackBar();
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.biFile = new DevExpress.XtraPrinting.Preview.PrintPreviewSubItem();
            this.biView = new DevExpress.XtraPrinting.Preview.PrintPreviewSubItem();
            this.biPageLayout = new DevExpress.XtraPrinting.Preview.PrintPreviewSubItem();
            this.biPageLayoutFacing = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.biPageLayoutContinuous = new DevExpress.XtraPrinting.Preview.PrintPreviewBarItem();
            this.barToolbarsListItem1 = new DevExpress.XtraBars.BarToolbarsListItem();
            this.printPreviewSubItem3 = new DevExpress.XtraPrinting.Preview.PrintPreviewSubItem();
            this.biExportPdf = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportHtm = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportMht = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportRtf = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportXls = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportXlsx = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportCsv = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportTxt = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biExportGraphic = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendPdf = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendMht = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendRtf = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendXls = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendXlsx = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendCsv = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendTxt = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.biSendGraphic = new DevExpress.XtraPrinting.Preview.PrintPreviewBarCheckItem();
            this.printControl = new DevExpress.XtraPrinting.Control.PrintControl();
            this.printingSystem = new DevExpress.XtraPrinting.PrintingSystem(this.components);
            this.printLink = new DevExpress.XtraPrintingLinks.PrintableComponentLinkBase(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.printBarManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxZoom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemZoomTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem)).BeginInit();
            this.SuspendLayout();
            // 
            // printBarManager
            // 
            this.printBarManager.Bars.AddRange(new DevExpress.XtraBars.Bar[] {
            this.previewBar,
            this.statusBar});
            this.printBarManager.DockControls.Add(this.barDockControlTop);
            this.printBarManager.DockControls.Add(this.barDockControlBottom);
            this.printBarManager.DockControls.Add(this.barDockControlLeft);
            this.printBarManager.DockControls.Add(this.barDockControlRight);
            this.printBarManager.Form = this;
            this.printBarManager.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("printBarManager.ImageStream")));
            this.printBarManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
            this.printPreviewStaticItem1,
            this.barStaticItem1,
            this.biProgress,
            this.biStopPageBuilding,
            this.barButtonItem1,
            this.biZoomFactor,
            this.biZoomTrack,
            this.biDocumentMap,
            this.biParameters,
            this.biSearch,
            this.biCustomize,
            this.biOpen,
            this.biSave,
            this.biPrint,
            this.biQuickPrint,
            this.biPageSetup,
            this.biEditHeaderAndFooter,
            this.biScale,
            this.biHandTool,
            this.biMagnifier,
            this.biZoomOut,
            this.biZoom,
            this.biZoomIn,
            this.biShowFirstPage,
            this.biShowPreviousPage,
            this.biShowNextPage,
            this.biShowLastPage,
            this.biMultiplePages,
            this.biBackgroundColor,
            this.biWatermark,
            this.biExportDocument,
            this.biSendViaEMail,
            this.biClosePreview,
            this.biFile,
            this.biView,
            this.printPreviewSubItem3,
            this.biPageLayout,
            this.biPageLayoutFacing,
            this.biPageLayoutContinuous,
            this.barToolbarsListItem1,
            this.biExportPdf,
            this.biExportHtm,
            this.biExportMht,
            this.biExportRtf,
            this.biExportXls,
            this.biExportXlsx,
            this.biExportCsv,
            this.biExportTxt,
            this.biExportGraphic,
            this.biSendPdf,
            this.biSendMht,
            this.biSendRtf,
            this.biSendXls,
            this.biSendXlsx,
            this.biSendCsv,
            this.biSendTxt,
            this.biSendGraphic});
            this.printBarManager.MaxItemId = 57;
            this.printBarManager.PreviewBar = this.previewBar;
            this.printBarManager.PrintControl = this.printControl;
            this.printBarManager.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemProgressBar,
            this.repositoryItemZoomTrackBar,
            this.comboBoxZoom});
            this.printBarManager.StatusBar = this.statusBar;
            this.printBarManager.TransparentEditors = true;
            // 
            // previewBar
            // 
            this.previewBar.BarName = "Toolbar";
            this.previewBar.DockCol = 0;
            this.previewBar.DockRow = 0;
            this.previewBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Top;
            this.previewBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.biDocumentMap),
            new DevExpress.XtraBars.LinkPersistInfo(this.biParameters),
            new DevExpress.XtraBars.LinkPersistInfo(this.biSearch),
            new DevExpress.XtraBars.LinkPersistInfo(this.biCustomize, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biOpen, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biSave),
            new DevExpress.XtraBars.LinkPersistInfo(this.biPrint, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biQuickPrint),
            new DevExpress.XtraBars.LinkPersistInfo(this.biPageSetup),
            new DevExpress.XtraBars.LinkPersistInfo(this.biEditHeaderAndFooter),
            new DevExpress.XtraBars.LinkPersistInfo(this.biScale),
            new DevExpress.XtraBars.LinkPersistInfo(this.biHandTool, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biMagnifier),
            new DevExpress.XtraBars.LinkPersistInfo(this.biZoomOut, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biZoom),
            new DevExpress.XtraBars.LinkPersistInfo(this.biZoomIn),
            new DevExpress.XtraBars.LinkPersistInfo(this.biShowFirstPage, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biShowPreviousPage),
            new DevExpress.XtraBars.LinkPersistInfo(this.biShowNextPage),
            new DevExpress.XtraBars.LinkPersistInfo(this.biShowLastPage),
            new DevExpress.XtraBars.LinkPersistInfo(this.biMultiplePages, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biBackgroundColor),
            new DevExpress.XtraBars.LinkPersistInfo(this.biWatermark),
            new DevExpress.XtraBars.LinkPersistInfo(this.biExportDocument, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biSendViaEMail),
            new DevExpress.XtraBars.LinkPersistInfo(this.biClosePreview, true)});
            this.previewBar.Text = "Toolbar";
            // 
            // biDocumentMap
            // 
            this.biDocumentMap.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biDocumentMap.Caption = "Document Map";
            this.biDocumentMap.Command = DevExpress.XtraPrinting.PrintingSystemCommand.DocumentMap;
            this.biDocumentMap.Enabled = false;
            this.biDocumentMap.Hint = "Document Map";
            this.biDocumentMap.Id = 7;
            this.biDocumentMap.ImageIndex = 19;
            this.biDocumentMap.Name = "biDocumentMap";
            this.biDocumentMap.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // biParameters
            // 
            this.biParameters.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biParameters.Caption = "Parameters";
            this.biParameters.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Parameters;
            this.biParameters.Enabled = false;
            this.biParameters.Hint = "Parameters";
            this.biParameters.Id = 8;
            this.biParameters.ImageIndex = 22;
            this.biParameters.Name = "biParameters";
            this.biParameters.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // biSearch
            // 
            this.biSearch.Caption = "Search";
            this.biSearch.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Find;
            this.biSearch.Enabled = false;
            this.biSearch.Hint = "Search";
            this.biSearch.Id = 9;
            this.biSearch.ImageIndex = 20;
            this.biSearch.Name = "biSearch";
            // 
            // biCustomize
            // 
            this.biCustomize.Caption = "Customize";
            this.biCustomize.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Customize;
            this.biCustomize.Enabled = false;
            this.biCustomize.Hint = "Customize";
            this.biCustomize.Id = 10;
            this.biCustomize.ImageIndex = 14;
            this.biCustomize.Name = "biCustomize";
            // 
            // biOpen
            // 
            this.biOpen.Caption = "Open";
            this.biOpen.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Open;
            this.biOpen.Hint = "Open a document";
            this.biOpen.Id = 11;
            this.biOpen.ImageIndex = 23;
            this.biOpen.Name = "biOpen";
            // 
            // biSave
            // 
            this.biSave.Caption = "Save";
            this.biSave.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Save;
            this.biSave.Enabled = false;
            this.biSave.Hint = "Save the document";
            this.biSave.Id = 12;
            this.biSave.ImageIndex = 24;
            this.biSave.Name = "biSave";
            // 
            // biPrint
            // 
            this.biPrint.Caption = "&Print...";
            this.biPrint.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Print;
            this.biPrint.Enabled = false;
            this.biPrint.Hint = "Print";
            this.biPrint.Id = 13;
            this.biPrint.ImageIndex = 0;
            this.biPrint.Name = "biPrint";
            // 
            // biQuickPrint
            // 
            this.biQuickPrint.Caption = "P&rint";
            this.biQuickPrint.Command = DevExpress.XtraPrinting.PrintingSystemCommand.PrintDirect;
            this.biQuickPrint.Enabled = false;
            this.biQuickPrint.Hint = "Quick Print";
            this.biQuickPrint.Id = 14;
            this.biQuickPrint.ImageIndex = 1;
            this.biQuickPrint.Name = "biQuickPrint";
            // 
            // biPageSetup
            // 
            this.biPageSetup.Caption = "Page Set&up...";
            this.biPageSetup.Command = DevExpress.XtraPrinting.PrintingSystemCommand.PageSetup;
            this.biPageSetup.Enabled = false;
            this.biPageSetup.Hint = "Page Setup";
            this.biPageSetup.Id = 15;
            this.biPageSetup.ImageIndex = 2;
            this.biPageSetup.Name = "biPageSetup";
            // 
            // biEditHeaderAndFooter
            // 
            this.biEditHeaderAndFooter.Caption = "Header And Footer";
            this.biEditHeaderAndFooter.Command = DevExpress.XtraPrinting.PrintingSystemCommand.EditPageHF;
            this.biEditHeaderAndFooter.Enabled = false;
            this.biEditHeaderAndFooter.Hint = "Header And Footer";
            this.biEditHeaderAndFooter.Id = 16;
            this.biEditHeaderAndFooter.ImageIndex = 15;
            this.biEditHeaderAndFooter.Name = "biEditHeaderAndFooter";
            // 
            // biScale
            // 
            this.biScale.ActAsDropDown = true;
            this.biScale.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.biScale.Caption = "Scale";
            this.biScale.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Scale;
            this.biScale.Enabled = false;
            this.biScale.Hint = "Scale";
            this.biScale.Id = 17;
            this.biScale.ImageIndex = 25;
            this.biScale.Name = "biScale";
            // 
            // biHandTool
            // 
            this.biHandTool.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biHandTool.Caption = "Hand Tool";
            this.biHandTool.Command = DevExpress.XtraPrinting.PrintingSystemCommand.HandTool;
            this.biHandTool.Enabled = false;
            this.biHandTool.Hint = "Hand Tool";
            this.biHandTool.Id = 18;
            this.biHandTool.ImageIndex = 16;
            this.biHandTool.Name = "biHandTool";
            // 
            // biMagnifier
            // 
            this.biMagnifier.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biMagnifier.Caption = "Magnifier";
            this.biMagnifier.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Magnifier;
            this.biMagnifier.Enabled = false;
            this.biMagnifier.Hint = "Magnifier";
            this.biMagnifier.Id = 19;
            this.biMagnifier.ImageIndex = 3;
            this.biMagnifier.Name = "biMagnifier";
            // 
            // biZoomOut
            // 
            this.biZoomOut.Caption = "Zoom Out";
            this.biZoomOut.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ZoomOut;
            this.biZoomOut.Enabled = false;
            this.biZoomOut.Hint = "Zoom Out";
            this.biZoomOut.Id = 20;
            this.biZoomOut.ImageIndex = 5;
            this.biZoomOut.Name = "biZoomOut";
            // 
            // biZoom
            // 
            this.biZoom.Caption = "Zoom";
            this.biZoom.Edit = this.comboBoxZoom;
            this.biZoom.EditValue = "100%";
            this.biZoom.Enabled = false;
            this.biZoom.Hint = "Zoom";
            this.biZoom.Id = 21;
            this.biZoom.Name = "biZoom";
            this.biZoom.Width = 70;
            // 
            // comboBoxZoom
            // 
            this.comboBoxZoom.AutoComplete = false;
            this.comboBoxZoom.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxZoom.DropDownRows = 11;
            this.comboBoxZoom.Name = "comboBoxZoom";
            this.comboBoxZoom.UseParentBackground = true;
            // 
            // biZoomIn
            // 
            this.biZoomIn.Caption = "Zoom In";
            this.biZoomIn.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ZoomIn;
            this.biZoomIn.Enabled = false;
            this.biZoomIn.Hint = "Zoom In";
            this.biZoomIn.Id = 22;
            this.biZoomIn.ImageIndex = 4;
            this.biZoomIn.Name = "biZoomIn";
            // 
            // biShowFirstPage
            // 
            this.biShowFirstPage.Caption = "First Page";
            this.biShowFirstPage.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ShowFirstPage;
            this.biShowFirstPage.Enabled = false;
            this.biShowFirstPage.Hint = "First Page";
            this.biShowFirstPage.Id = 23;
            this.biShowFirstPage.ImageIndex = 7;
            this.biShowFirstPage.Name = "biShowFirstPage";
            // 
            // biShowPreviousPage
            // 
            this.biShowPreviousPage.Caption = "Previous Page";
            this.biShowPreviousPage.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ShowPrevPage;
            this.biShowPreviousPage.Enabled = false;
            this.biShowPreviousPage.Hint = "Previous Page";
            this.biShowPreviousPage.Id = 24;
            this.biShowPreviousPage.ImageIndex = 8;
            this.biShowPreviousPage.Name = "biShowPreviousPage";
            // 
            // biShowNextPage
            // 
            this.biShowNextPage.Caption = "Next Page";
            this.biShowNextPage.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ShowNextPage;
            this.biShowNextPage.Enabled = false;
            this.biShowNextPage.Hint = "Next Page";
            this.biShowNextPage.Id = 25;
            this.biShowNextPage.ImageIndex = 9;
            this.biShowNextPage.Name = "biShowNextPage";
            // 
            // biShowLastPage
            // 
            this.biShowLastPage.Caption = "Last Page";
            this.biShowLastPage.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ShowLastPage;
            this.biShowLastPage.Enabled = false;
            this.biShowLastPage.Hint = "Last Page";
            this.biShowLastPage.Id = 26;
            this.biShowLastPage.ImageIndex = 10;
            this.biShowLastPage.Name = "biShowLastPage";
            // 
            // biMultiplePages
            // 
            this.biMultiplePages.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.biMultiplePages.Caption = "Multiple Pages";
            this.biMultiplePages.Command = DevExpress.XtraPrinting.PrintingSystemCommand.MultiplePages;
            this.biMultiplePages.Enabled = false;
            this.biMultiplePages.Hint = "Multiple Pages";
            this.biMultiplePages.Id = 27;
            this.biMultiplePages.ImageIndex = 11;
            this.biMultiplePages.Name = "biMultiplePages";
            // 
            // biBackgroundColor
            // 
            this.biBackgroundColor.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.biBackgroundColor.Caption = "&Color...";
            this.biBackgroundColor.Command = DevExpress.XtraPrinting.PrintingSystemCommand.FillBackground;
            this.biBackgroundColor.Enabled = false;
            this.biBackgroundColor.Hint = "Background";
            this.biBackgroundColor.Id = 28;
            this.biBackgroundColor.ImageIndex = 12;
            this.biBackgroundColor.Name = "biBackgroundColor";
            // 
            // biWatermark
            // 
            this.biWatermark.Caption = "&Watermark...";
            this.biWatermark.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Watermark;
            this.biWatermark.Enabled = false;
            this.biWatermark.Hint = "Watermark";
            this.biWatermark.Id = 29;
            this.biWatermark.ImageIndex = 21;
            this.biWatermark.Name = "biWatermark";
            // 
            // biExportDocument
            // 
            this.biExportDocument.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.biExportDocument.Caption = "Export Document...";
            this.biExportDocument.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportFile;
            this.biExportDocument.Enabled = false;
            this.biExportDocument.Hint = "Export Document...";
            this.biExportDocument.Id = 30;
            this.biExportDocument.ImageIndex = 18;
            this.biExportDocument.Name = "biExportDocument";
            // 
            // biSendViaEMail
            // 
            this.biSendViaEMail.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.DropDown;
            this.biSendViaEMail.Caption = "Send via E-Mail...";
            this.biSendViaEMail.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendFile;
            this.biSendViaEMail.Enabled = false;
            this.biSendViaEMail.Hint = "Send via E-Mail...";
            this.biSendViaEMail.Id = 31;
            this.biSendViaEMail.ImageIndex = 17;
            this.biSendViaEMail.Name = "biSendViaEMail";
            // 
            // biClosePreview
            // 
            this.biClosePreview.Caption = "E&xit";
            this.biClosePreview.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ClosePreview;
            this.biClosePreview.Hint = "Close Preview";
            this.biClosePreview.Id = 32;
            this.biClosePreview.ImageIndex = 13;
            this.biClosePreview.Name = "biClosePreview";
            // 
            // statusBar
            // 
            this.statusBar.BarName = "Status Bar";
            this.statusBar.CanDockStyle = DevExpress.XtraBars.BarCanDockStyle.Bottom;
            this.statusBar.DockCol = 0;
            this.statusBar.DockRow = 0;
            this.statusBar.DockStyle = DevExpress.XtraBars.BarDockStyle.Bottom;
            this.statusBar.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.printPreviewStaticItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.barStaticItem1, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biProgress),
            new DevExpress.XtraBars.LinkPersistInfo(this.biStopPageBuilding),
            new DevExpress.XtraBars.LinkPersistInfo(this.barButtonItem1),
            new DevExpress.XtraBars.LinkPersistInfo(this.biZoomFactor, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biZoomTrack)});
            this.statusBar.OptionsBar.AllowQuickCustomization = false;
            this.statusBar.OptionsBar.DrawDragBorder = false;
            this.statusBar.OptionsBar.UseWholeRow = true;
            this.statusBar.Text = "Status Bar";
            // 
            // printPreviewStaticItem1
            // 
            this.printPreviewStaticItem1.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.printPreviewStaticItem1.Caption = "Nothing";
            this.printPreviewStaticItem1.Id = 0;
            this.printPreviewStaticItem1.LeftIndent = 1;
            this.printPreviewStaticItem1.Name = "printPreviewStaticItem1";
            this.printPreviewStaticItem1.RightIndent = 1;
            this.printPreviewStaticItem1.TextAlignment = System.Drawing.StringAlignment.Near;
            this.printPreviewStaticItem1.Type = "PageOfPages";
            // 
            // barStaticItem1
            // 
            this.barStaticItem1.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.barStaticItem1.Id = 1;
            this.barStaticItem1.Name = "barStaticItem1";
            this.barStaticItem1.TextAlignment = System.Drawing.StringAlignment.Near;
            this.barStaticItem1.Visibility = DevExpress.XtraBars.BarItemVisibility.OnlyInRuntime;
            // 
            // biProgress
            // 
            this.biProgress.Edit = this.repositoryItemProgressBar;
            this.biProgress.EditHeight = 12;
            this.biProgress.Id = 2;
            this.biProgress.Name = "biProgress";
            this.biProgress.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            this.biProgress.Width = 150;
            // 
            // repositoryItemProgressBar
            // 
            this.repositoryItemProgressBar.Name = "repositoryItemProgressBar";
            this.repositoryItemProgressBar.UseParentBackground = true;
            // 
            // biStopPageBuilding
            // 
            this.biStopPageBuilding.Caption = "Stop";
            this.biStopPageBuilding.Command = DevExpress.XtraPrinting.PrintingSystemCommand.StopPageBuilding;
            this.biStopPageBuilding.Enabled = false;
            this.biStopPageBuilding.Hint = "Stop";
            this.biStopPageBuilding.Id = 3;
            this.biStopPageBuilding.Name = "biStopPageBuilding";
            this.biStopPageBuilding.Visibility = DevExpress.XtraBars.BarItemVisibility.Never;
            // 
            // barButtonItem1
            // 
            this.barButtonItem1.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Left;
            this.barButtonItem1.Enabled = false;
            this.barButtonItem1.Id = 4;
            this.barButtonItem1.Name = "barButtonItem1";
            this.barButtonItem1.Visibility = DevExpress.XtraBars.BarItemVisibility.OnlyInRuntime;
            // 
            // biZoomFactor
            // 
            this.biZoomFactor.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.biZoomFactor.Border = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.biZoomFactor.Caption = "100%";
            this.biZoomFactor.Id = 5;
            this.biZoomFactor.Name = "biZoomFactor";
            this.biZoomFactor.TextAlignment = System.Drawing.StringAlignment.Far;
            this.biZoomFactor.Type = "ZoomFactor";
            this.biZoomFactor.Width = 40;
            // 
            // biZoomTrack
            // 
            this.biZoomTrack.Alignment = DevExpress.XtraBars.BarItemLinkAlignment.Right;
            this.biZoomTrack.Edit = this.repositoryItemZoomTrackBar;
            this.biZoomTrack.EditValue = 90;
            this.biZoomTrack.Enabled = false;
            this.biZoomTrack.Id = 6;
            this.biZoomTrack.Name = "biZoomTrack";
            this.biZoomTrack.Range = new int[] {
        10,
        500};
            this.biZoomTrack.Width = 140;
            // 
            // repositoryItemZoomTrackBar
            // 
            this.repositoryItemZoomTrackBar.Alignment = DevExpress.Utils.VertAlignment.Center;
            this.repositoryItemZoomTrackBar.AllowFocused = false;
            this.repositoryItemZoomTrackBar.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.repositoryItemZoomTrackBar.Maximum = 180;
            this.repositoryItemZoomTrackBar.Name = "repositoryItemZoomTrackBar";
            this.repositoryItemZoomTrackBar.ScrollThumbStyle = DevExpress.XtraEditors.Repository.ScrollThumbStyle.ArrowDownRight;
            this.repositoryItemZoomTrackBar.UseParentBackground = true;
            // 
            // barDockControlTop
            // 
            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Size = new System.Drawing.Size(669, 31);
            // 
            // barDockControlBottom
            // 
            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 238);
            this.barDockControlBottom.Size = new System.Drawing.Size(669, 28);
            // 
            // barDockControlLeft
            // 
            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 31);
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 207);
            // 
            // barDockControlRight
            // 
            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(669, 31);
            this.barDockControlRight.Size = new System.Drawing.Size(0, 207);
            // 
            // biFile
            // 
            this.biFile.Caption = "&File";
            this.biFile.Command = DevExpress.XtraPrinting.PrintingSystemCommand.File;
            this.biFile.Id = 33;
            this.biFile.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.biPageSetup),
            new DevExpress.XtraBars.LinkPersistInfo(this.biPrint),
            new DevExpress.XtraBars.LinkPersistInfo(this.biQuickPrint),
            new DevExpress.XtraBars.LinkPersistInfo(this.biExportDocument, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.biSendViaEMail),
            new DevExpress.XtraBars.LinkPersistInfo(this.biClosePreview, true)});
            this.biFile.Name = "biFile";
            // 
            // biView
            // 
            this.biView.Caption = "&View";
            this.biView.Command = DevExpress.XtraPrinting.PrintingSystemCommand.View;
            this.biView.Id = 34;
            this.biView.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.biPageLayout, true),
            new DevExpress.XtraBars.LinkPersistInfo(this.barToolbarsListItem1, true)});
            this.biView.Name = "biView";
            // 
            // biPageLayout
            // 
            this.biPageLayout.Caption = "&Page Layout";
            this.biPageLayout.Command = DevExpress.XtraPrinting.PrintingSystemCommand.PageLayout;
            this.biPageLayout.Id = 36;
            this.biPageLayout.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.biPageLayoutFacing),
            new DevExpress.XtraBars.LinkPersistInfo(this.biPageLayoutContinuous)});
            this.biPageLayout.Name = "biPageLayout";
            // 
            // biPageLayoutFacing
            // 
            this.biPageLayoutFacing.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biPageLayoutFacing.Caption = "&Facing";
            this.biPageLayoutFacing.Command = DevExpress.XtraPrinting.PrintingSystemCommand.PageLayoutFacing;
            this.biPageLayoutFacing.Enabled = false;
            this.biPageLayoutFacing.GroupIndex = 100;
            this.biPageLayoutFacing.Id = 37;
            this.biPageLayoutFacing.Name = "biPageLayoutFacing";
            // 
            // biPageLayoutContinuous
            // 
            this.biPageLayoutContinuous.ButtonStyle = DevExpress.XtraBars.BarButtonStyle.Check;
            this.biPageLayoutContinuous.Caption = "&Continuous";
            this.biPageLayoutContinuous.Command = DevExpress.XtraPrinting.PrintingSystemCommand.PageLayoutContinuous;
            this.biPageLayoutContinuous.Enabled = false;
            this.biPageLayoutContinuous.GroupIndex = 100;
            this.biPageLayoutContinuous.Id = 38;
            this.biPageLayoutContinuous.Name = "biPageLayoutContinuous";
            // 
            // barToolbarsListItem1
            // 
            this.barToolbarsListItem1.Caption = "Bars";
            this.barToolbarsListItem1.Id = 39;
            this.barToolbarsListItem1.Name = "barToolbarsListItem1";
            // 
            // printPreviewSubItem3
            // 
            this.printPreviewSubItem3.Caption = "&Background";
            this.printPreviewSubItem3.Command = DevExpress.XtraPrinting.PrintingSystemCommand.Background;
            this.printPreviewSubItem3.Id = 35;
            this.printPreviewSubItem3.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
            new DevExpress.XtraBars.LinkPersistInfo(this.biBackgroundColor),
            new DevExpress.XtraBars.LinkPersistInfo(this.biWatermark)});
            this.printPreviewSubItem3.Name = "printPreviewSubItem3";
            // 
            // biExportPdf
            // 
            this.biExportPdf.Caption = "PDF File";
            this.biExportPdf.Checked = true;
            this.biExportPdf.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportPdf;
            this.biExportPdf.Enabled = false;
            this.biExportPdf.GroupIndex = 2;
            this.biExportPdf.Hint = "PDF File";
            this.biExportPdf.Id = 40;
            this.biExportPdf.Name = "biExportPdf";
            // 
            // biExportHtm
            // 
            this.biExportHtm.Caption = "HTML File";
            this.biExportHtm.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportHtm;
            this.biExportHtm.Enabled = false;
            this.biExportHtm.GroupIndex = 2;
            this.biExportHtm.Hint = "HTML File";
            this.biExportHtm.Id = 41;
            this.biExportHtm.Name = "biExportHtm";
            // 
            // biExportMht
            // 
            this.biExportMht.Caption = "MHT File";
            this.biExportMht.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportMht;
            this.biExportMht.Enabled = false;
            this.biExportMht.GroupIndex = 2;
            this.biExportMht.Hint = "MHT File";
            this.biExportMht.Id = 42;
            this.biExportMht.Name = "biExportMht";
            // 
            // biExportRtf
            // 
            this.biExportRtf.Caption = "RTF File";
            this.biExportRtf.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportRtf;
            this.biExportRtf.Enabled = false;
            this.biExportRtf.GroupIndex = 2;
            this.biExportRtf.Hint = "RTF File";
            this.biExportRtf.Id = 43;
            this.biExportRtf.Name = "biExportRtf";
            // 
            // biExportXls
            // 
            this.biExportXls.Caption = "XLS File";
            this.biExportXls.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportXls;
            this.biExportXls.Enabled = false;
            this.biExportXls.GroupIndex = 2;
            this.biExportXls.Hint = "XLS File";
            this.biExportXls.Id = 44;
            this.biExportXls.Name = "biExportXls";
            // 
            // biExportXlsx
            // 
            this.biExportXlsx.Caption = "XLSX File";
            this.biExportXlsx.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportXlsx;
            this.biExportXlsx.Enabled = false;
            this.biExportXlsx.GroupIndex = 2;
            this.biExportXlsx.Hint = "XLSX File";
            this.biExportXlsx.Id = 45;
            this.biExportXlsx.Name = "biExportXlsx";
            // 
            // biExportCsv
            // 
            this.biExportCsv.Caption = "CSV File";
            this.biExportCsv.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportCsv;
            this.biExportCsv.Enabled = false;
            this.biExportCsv.GroupIndex = 2;
            this.biExportCsv.Hint = "CSV File";
            this.biExportCsv.Id = 46;
            this.biExportCsv.Name = "biExportCsv";
            // 
            // biExportTxt
            // 
            this.biExportTxt.Caption = "Text File";
            this.biExportTxt.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportTxt;
            this.biExportTxt.Enabled = false;
            this.biExportTxt.GroupIndex = 2;
            this.biExportTxt.Hint = "Text File";
            this.biExportTxt.Id = 47;
            this.biExportTxt.Name = "biExportTxt";
            // 
            // biExportGraphic
            // 
            this.biExportGraphic.Caption = "Image File";
            this.biExportGraphic.Command = DevExpress.XtraPrinting.PrintingSystemCommand.ExportGraphic;
            this.biExportGraphic.Enabled = false;
            this.biExportGraphic.GroupIndex = 2;
            this.biExportGraphic.Hint = "Image File";
            this.biExportGraphic.Id = 48;
            this.biExportGraphic.Name = "biExportGraphic";
            // 
            // biSendPdf
            // 
            this.biSendPdf.Caption = "PDF File";
            this.biSendPdf.Checked = true;
            this.biSendPdf.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendPdf;
            this.biSendPdf.Enabled = false;
            this.biSendPdf.GroupIndex = 1;
            this.biSendPdf.Hint = "PDF File";
            this.biSendPdf.Id = 49;
            this.biSendPdf.Name = "biSendPdf";
            // 
            // biSendMht
            // 
            this.biSendMht.Caption = "MHT File";
            this.biSendMht.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendMht;
            this.biSendMht.Enabled = false;
            this.biSendMht.GroupIndex = 1;
            this.biSendMht.Hint = "MHT File";
            this.biSendMht.Id = 50;
            this.biSendMht.Name = "biSendMht";
            // 
            // biSendRtf
            // 
            this.biSendRtf.Caption = "RTF File";
            this.biSendRtf.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendRtf;
            this.biSendRtf.Enabled = false;
            this.biSendRtf.GroupIndex = 1;
            this.biSendRtf.Hint = "RTF File";
            this.biSendRtf.Id = 51;
            this.biSendRtf.Name = "biSendRtf";
            // 
            // biSendXls
            // 
            this.biSendXls.Caption = "XLS File";
            this.biSendXls.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendXls;
            this.biSendXls.Enabled = false;
            this.biSendXls.GroupIndex = 1;
            this.biSendXls.Hint = "XLS File";
            this.biSendXls.Id = 52;
            this.biSendXls.Name = "biSendXls";
            // 
            // biSendXlsx
            // 
            this.biSendXlsx.Caption = "XLSX File";
            this.biSendXlsx.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendXlsx;
            this.biSendXlsx.Enabled = false;
            this.biSendXlsx.GroupIndex = 1;
            this.biSendXlsx.Hint = "XLSX File";
            this.biSendXlsx.Id = 53;
            this.biSendXlsx.Name = "biSendXlsx";
            // 
            // biSendCsv
            // 
            this.biSendCsv.Caption = "CSV File";
            this.biSendCsv.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendCsv;
            this.biSendCsv.Enabled = false;
            this.biSendCsv.GroupIndex = 1;
            this.biSendCsv.Hint = "CSV File";
            this.biSendCsv.Id = 54;
            this.biSendCsv.Name = "biSendCsv";
            // 
            // biSendTxt
            // 
            this.biSendTxt.Caption = "Text File";
            this.biSendTxt.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendTxt;
            this.biSendTxt.Enabled = false;
            this.biSendTxt.GroupIndex = 1;
            this.biSendTxt.Hint = "Text File";
            this.biSendTxt.Id = 55;
            this.biSendTxt.Name = "biSendTxt";
            // 
            // biSendGraphic
            // 
            this.biSendGraphic.Caption = "Image File";
            this.biSendGraphic.Command = DevExpress.XtraPrinting.PrintingSystemCommand.SendGraphic;
            this.biSendGraphic.Enabled = false;
            this.biSendGraphic.GroupIndex = 1;
            this.biSendGraphic.Hint = "Image File";
            this.biSendGraphic.Id = 56;
            this.biSendGraphic.Name = "biSendGraphic";
            // 
            // printControl
            // 
            this.printControl.BackColor = System.Drawing.Color.Empty;
            this.printControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.printControl.ForeColor = System.Drawing.Color.Empty;
            this.printControl.IsMetric = true;
            this.printControl.Location = new System.Drawing.Point(0, 31);
            this.printControl.Name = "printControl";
            this.printControl.PrintingSystem = this.printingSystem;
            this.printControl.Size = new System.Drawing.Size(669, 207);
            this.printControl.TabIndex = 4;
            this.printControl.TooltipFont = new System.Drawing.Font("Tahoma", 8.25F);
            // 
            // printLink
            // 
            this.printLink.Landscape = true;
            this.printLink.Margins = new System.Drawing.Printing.Margins(1, 1, 1, 1);
            this.printLink.PaperKind = PaperKind.A4;
            this.printLink.PrintingSystemBase = this.printingSystem;
            // 
            // PrintPreviewControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.printControl);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.LookAndFeel.SkinName = "Caramel";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Name = "PrintPreviewControl";
            this.Size = new System.Drawing.Size(669, 266);
            ((System.ComponentModel.ISupportInitialize)(this.printBarManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxZoom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemProgressBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemZoomTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.printingSystem)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
