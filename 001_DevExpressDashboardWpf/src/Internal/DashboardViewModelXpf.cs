/*
 * View model for a WPF dashboard that builds a tree of per-item view models from the data
 * service's layout and records each item by name in two lookups. The dependency controller created
 * in the constructor drives data loading and change notifications, and its handlers update the
 * title's master-filter values and queue reloads on the DashboardControl. Export and printing
 * gather the non-null item states from the interactive items and pass them to XpfDataService.
 * Saving and loading the layout walk the DashboardLayoutManager tree, turning pane sizes into star
 * GridLengths and back. DashboardControl must be assigned before most members that use it run.
 */
#pragma warning disable 1591

#pragma warning disable 612, 618
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Mvvm.UI;
using DevExpress.DashboardCommon.ViewModel;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Layout;
using DevExpress.DashboardCommon.Native;
using System.Windows.Controls;
using DevExpress.DashboardCommon.Printing;
using DevExpress.XtraPrinting;

namespace DevExpress.DashboardWpf.Internal {
	public class DashboardViewModelXpf : BaseViewModelXpf, IBaseDashboardViewModel, IDashboardInteractivityItemProvider {
		public static readonly string TitlePropertyName = "Title";
		/// <summary>
		/// Every non-group item, keyed by dashboard item name; IsLoaded, exports, master-filter
		/// values and the provider's GetItems all read this map.
		/// </summary>
		protected readonly Dictionary<string, IDashboardInteractivityItem> interactivityItems = new Dictionary<string, IDashboardInteractivityItem>();
		/// <summary>
		/// Every item view model including groups, keyed by name; the print and maximize flags are
		/// pushed to all of these.
		/// </summary>
		protected readonly Dictionary<string, BaseDashboardItemViewModelXpf> models = new Dictionary<string, BaseDashboardItemViewModelXpf>();
		private readonly DashboardDependencyController dependencyController;
		BindableBase IBaseDashboardViewModel.Title { get { return Title; } }
		IDashboardItemWrapper IBaseDashboardViewModel.Layout { get { return Layout; } }
		public virtual DashboardTitleViewModelXpf Title { get; protected set; }
		public virtual bool AllowPrintDashboard { get; set; }
		public virtual bool AllowPrintDashboardItems { get; set; }
		public virtual bool AllowMaximizeDashboardItems { get; set; }
		/// <summary>
		/// True only when a control is set, its parameters button is shown and the dashboard has at
		/// least one parameter; any other case yields false.
		/// </summary>
		public virtual bool AllowParameters { get { return DashboardControl.With(x => x.ShowParametersButton ? (DashboardCommon.Dashboard)x.Dashboard : null).Return(x => x.Parameters.Any(), () => false); } }
		public virtual ParametersViewModel ParametersViewModel { get; set; }
		public virtual ExportViewModel ExportViewModel { get; set; }
		public virtual DashboardErrorViewModel DashboardError { get; set; }
		public override string ExportTitle { get { return Title.Title; } } 
		public DashboardItemWrapper Layout { get; private set; }
		protected internal DashboardControl DashboardControl { get; set; }
		/// <summary>
		/// With no interactive items this is true, because All over an empty sequence returns true.
		/// </summary>
		public bool IsLoaded { get { return interactivityItems.Values.All(x => x.IsLoaded); } }
		
		public event DrillActionEventHandler DrillDownPerformed;
		public event DrillActionEventHandler DrillUpPerformed;
		public event MasterFilterClearedEventHandler MasterFilterCleared;
		public event MasterFilterSetEventHandler MasterFilterSet;
		protected DashboardViewModelXpf() {
			DashboardError = ViewModelSource.Create<DashboardErrorViewModel>();
			// When the control has RaiseExceptions set, any change to the error view model is
			// rethrown as an Exception carrying its message.
			DashboardError.Changed += (sender, e) => { if(DashboardControl.RaiseExceptions) { throw new Exception(DashboardError.ErrorMessage); } };
		}
		public DashboardViewModelXpf(IXPFService dataService, bool isFullscreenMode)
			: this() {
			ServiceContainer.RegisterService(new DashboardService(dataService), false);
			ServiceContainer.RegisterService(new DispatcherService(), false);
			// The layout is built first, which fills models and interactivityItems through
			// CreateViewModel, before the title is created and the dependency controller is
			// created and its events hooked.
			Layout = CreateLayout(dataService.GetLayout(), isFullscreenMode);
			Title = ViewModelSource.Create<DashboardTitleViewModelXpf>(() => new DashboardTitleViewModelXpf(this, dataService.Dashboard.CreateTitleViewModel()));
			dependencyController = new DashboardDependencyController(dataService.Dashboard, this);
			dependencyController.OnChanged += OnItemInDependencyControllerChanged;
			dependencyController.OnLoadData += OnDependencyControllerLoadData;
		}
		void IBaseDashboardViewModel.Invalidate(Action action) {
			// Redraws the control and passes the action to its Add method; nothing happens when no
			// control is set.
			DashboardControl.Do(x => {
				x.InvalidateVisual();
				x.Add(action);
			});
		}
		public virtual void LoadData() {
			LoadDashboardData();
		}
		void LoadDashboardData() {
			dependencyController.LoadData(DashboardError); 
		}
		public void InvalidateAllItems() {
			dependencyController.InvalidateAllItems();
		}
		public virtual void InvalidateItem(string dashboardItemName) {
			dependencyController.ForceInvalidateItem(dashboardItemName);
		}
		public IPrintable GetPrintableComponent(string dashboardItemName) {
			DashboardState state = new DashboardState();
			// Builds a state holding every dashboard parameter's current name, value and type plus
			// the state of the one requested item.
			foreach(DashboardParameter parameter in XpfDataService.Dashboard.Parameters) {
				state.Parameters.Add(new DashboardParameterState(parameter.Name, parameter.Value, parameter.Type));
			}
			// The indexer throws KeyNotFoundException for a name absent from interactivityItems,
			// which includes group items.
			DashboardItemState itemState = interactivityItems[dashboardItemName].ItemState;
			if(itemState != null) {
				state.Items.Add(itemState);
			}
			return XpfDataService.GetPrintableComponent(dashboardItemName, state);
		}
		public void PerformExport(Stream stream, string itemName, DashboardExportFormat format, DashboardExportMode exportMode, IDashboardExportOptions options, int width, int height) {
			// Collects the state of every interactive item, dropping the null ones, so the export
			// reflects the current filters and drill levels.
			DashboardItemState[] items = interactivityItems.Values.Select(v => v.ItemState).Where(s => s != null).ToArray();
			XpfDataService.PerformExport(stream, itemName, format, exportMode, options, items, width, height);
		}
		public void PerformExport(string filePath, string itemName, DashboardExportFormat format, DashboardExportMode exportMode, IDashboardExportOptions options, int width, int height) {
			// FileMode.Create creates the file or truncates an existing one; if the export throws,
			// the stream is closed and the partial file deleted before the exception is rethrown
			// with its stack intact.
			FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
			try {
				PerformExport(fileStream, itemName, format, exportMode, options, width, height);
				fileStream.Close();
			} catch {
				fileStream.Close();
				File.Delete(filePath);
				throw;
			}
		}
		public void ExportToPdf() {
			// The target and format are set first, then ShowOptions is called; the image and Excel
			// methods below follow the same order.
			ExportViewModel.ElementModel = this;
			ExportViewModel.ExportFormat = DashboardExportFormat.Pdf;
			ExportViewModel.ShowOptions();
		}
		public void ExportToImage() {
			ExportViewModel.ElementModel = this;
			ExportViewModel.ExportFormat = DashboardExportFormat.Image;
			ExportViewModel.ShowOptions();
		}
		public void ExportToExcel() {
			ExportViewModel.ElementModel = this;
			ExportViewModel.ExportFormat = DashboardExportFormat.Excel;
			ExportViewModel.ShowOptions();
		}
		public override void ExportTo(DashboardExportFormat dashboardExportFormat, string fileName, IDashboardExportOptions options, string caption) {
			// Exports the entire dashboard at the control's current size truncated to int, so an
			// ActualWidth of 812.6 becomes 812; the caption is passed in the item-name position.
			PerformExport(fileName, caption, dashboardExportFormat, DashboardExportMode.EntireDashboard, options, (int)DashboardControl.ActualWidth, (int)DashboardControl.ActualHeight);
		}
		public ExportViewModel CreateExportViewModel() {
			return ViewModelSource.Create<ExportViewModel>(() => new ExportViewModel(this));
		}
		public void SaveDashboardLayout(Stream stream) {
			XmlHelper.CheckStream(stream);
			// Wraps the pane tree produced by GetDashboardLayout in an XDocument and writes it to
			// the checked stream.
			XDocument document = new XDocument(new object[] { DashboardLayoutSerializer.SaveLayoutToXml(GetDashboardLayout()) });
			XmlHelper.SaveXmlToStream(stream, document);
		}
		public DashboardPane GetDashboardLayout() {
			// Starts the recursive walk at the layout manager's root.
			return GetDashboardLayout(DashboardControl.GetLayoutManager().LayoutRoot);
		}
		DashboardPane GetDashboardLayout(BaseLayoutItem baseLayoutItem) {
			DashboardPane pane = null;
			if(baseLayoutItem is DashboardLayoutGroup) {
				// A group becomes a Group pane carrying its name and orientation, and each child
				// item is converted recursively into its Panes list; any other item becomes a
				// named Document pane.
				pane = new DashboardPane() { Type = DashboardPaneType.Group, Name = (baseLayoutItem as DashboardLayoutGroup).Name, Panes = new List<DashboardPane>(), Orientation = (baseLayoutItem as DashboardLayoutGroup).Orientation == Orientation.Vertical ? DashboardLayoutGroupOrientation.Vertical : DashboardLayoutGroupOrientation.Horizontal };
				foreach(BaseLayoutItem item in (baseLayoutItem as DashboardLayoutGroup).Items)
					pane.Panes.Add(GetDashboardLayout(item));
			} else {
				pane = new DashboardPane() { Type = DashboardPaneType.Document, Name = baseLayoutItem.Name };
			}
			// The root has no parent and keeps the default Size. Otherwise Size takes the star
			// value along the parent's axis, so a child of a vertical group with ItemHeight 2*
			// gets Size 2, and one in a horizontal group takes its width instead.
			if(baseLayoutItem.Parent != null) {
				if(baseLayoutItem.Parent.Orientation == Orientation.Vertical) {
					pane.Size = baseLayoutItem.ItemHeight.Value;
				} else {
					pane.Size = baseLayoutItem.ItemWidth.Value;
				}
			}
			return pane;
		}
		public void LoadDashboardLayout(Stream stream) {
			XmlHelper.CheckStream(stream);
			// Expects a root element named LayoutTree; a deserialized result that is not a
			// DashboardPane is ignored.
			XElement element = XmlHelper.LoadXmlFromStream(stream, "LayoutTree");
			DashboardPane pane = DashboardLayoutSerializer.LoadLayoutFromXml(element, new DashboardPaneFactory()) as DashboardPane;
			if(pane != null)
				LoadDashboardLayoutItem(pane, DashboardControl.GetLayoutManager());
		}
		void LoadDashboardLayoutItem(DashboardPane pane, DashboardLayoutManager layoutManager) {
			// Resizes each named child's layout item along its parent's orientation, so Size 2 in
			// a vertical parent becomes ItemHeight 2*; unnamed panes are not resized, but group
			// panes are always descended into.
			foreach(DashboardPane childPane in pane.Panes) {
				if(!String.IsNullOrEmpty(childPane.Name)) {
					BaseLayoutItem layoutItem = layoutManager.GetItem(childPane.Name);
					if(layoutItem.Parent.Orientation == Orientation.Vertical) {
						layoutItem.ItemHeight = new GridLength(childPane.Size, GridUnitType.Star);
					}
					else {
						layoutItem.ItemWidth = new GridLength(childPane.Size, GridUnitType.Star);
					}
				}
				if(childPane.Type == DashboardPaneType.Group)
					LoadDashboardLayoutItem(childPane, layoutManager);
			}
		}
		internal void SetAllowPrintDashboardItems(bool value) {
			// Sets the dashboard-level flag and then copies it to every item model, groups
			// included.
			AllowPrintDashboardItems = value;
			foreach(BaseDashboardItemViewModelXpf model in models.Values) {
				model.AllowPrintDashboardItems = value;
			}
		}
		internal void SetAllowMaximizeDashboardItems(bool value) {
			AllowMaximizeDashboardItems = value;
			foreach(BaseDashboardItemViewModelXpf model in models.Values) {
				model.AllowMaximizeDashboardItems = value;
			}
		}
		internal bool Assign(IDashboardInteractivityItemProvider itemProvider) {
			bool result = false;
			// Only names that this dashboard also tracks are copied; each item whose state
			// actually changes is force-invalidated, and the result is true if at least one
			// changed.
			foreach(string name in itemProvider.GetItems()) {
				if(!interactivityItems.ContainsKey(name))
					continue;
				IDashboardInteractivityItem affectedItem = GetItem(name);
				IDashboardInteractivityItem sourceItem = itemProvider.GetItem(name);
				if(AssignItemState(affectedItem, sourceItem)) {
					dependencyController.ForceInvalidateItem(name);
					result = true;
				}
			}
			return result;
		}
		protected virtual bool AssignItemState(IDashboardInteractivityItem affectedItem, IDashboardInteractivityItem item) {
			return affectedItem.Assign(item);
		}
		internal List<DashboardItemState> GetMasterItemsState(string itemName) {
			return dependencyController.GetMasterItemsState(itemName);
		}
		public virtual ParametersViewModel CreateParametersViewModel() {
			return ViewModelSource.Create<ParametersViewModel>(() => new ParametersViewModel(this));
		}
		public BaseDashboardItemViewModelXpf GetItemModel(string dashboardItemName) {
			BaseDashboardItemViewModelXpf model = null;
			if(models.TryGetValue(dashboardItemName, out model)) {
				return model;
			}
			return null;
		}
		void OnItemInDependencyControllerChanged(object sender, EventArgs e) {
			// Recomputes the title's filter text from all items whenever any item changes, then
			// refreshes the caption of the item that raised the event, which must be a
			// BaseDashboardItemViewModelXpf.
			Title.MasterFilterValues = GetActualMasterFilterValues();
			((BaseDashboardItemViewModelXpf)sender).UpdateCaption();
		}
		object GetActualMasterFilterValues() {
			// Gathers the master-filter values of all interactive items. A single dimension with a
			// single value returns just that value, such as one selected country; two or more
			// values return the whole list; none returns null.
			List<TitleMasterFilterValue> values = new List<TitleMasterFilterValue>();
			foreach(IDashboardInteractivityItem item in interactivityItems.Values) {
				foreach(DimensionFilterValues filterValue in item.GetMasterFilterValues()) {
					values.Add(new TitleMasterFilterValue(filterValue));
				}
			}
			if(values.Count == 1 && values[0].Values.Count == 1)
				return values[0].Values[0];
			return values.Any() ? values : null;
		}
		void OnDependencyControllerLoadData(object sender, EventArgs e) {
			// Skips everything when no control is set. InvalidateVisual runs only on the control's
			// dispatcher thread, where CheckAccess is true, while the reload is always handed to
			// the control's Add.
			this.With(x => x.DashboardControl).Do(x => {
				if(x.Dispatcher.CheckAccess())
					x.InvalidateVisual();
				x.Add(LoadDashboardData);
			});
		}
		DashboardItemWrapper CreateLayout(IDashboardLayoutNode layoutNode, bool isFullscreenMode) {
			// Mirrors the layout node tree: nodes without an item name get a plain
			// LayoutGroupViewModel, named nodes get a typed item view model, and group nodes
			// recurse into their children.
			DashboardItemWrapper item = new DashboardItemWrapper { DashboardLayoutNode = layoutNode };
			var itemName = layoutNode.DashboardItemName;
			if(string.IsNullOrEmpty(itemName)) {
				item.ViewModel = ViewModelSource.Create<LayoutGroupViewModel>();
			} else {
				item.ViewModel = CreateViewModel(itemName, isFullscreenMode);
			}
			if(layoutNode.IsGroup) {
				foreach(IDashboardLayoutNode childNode in layoutNode.ChildNodes) {
					item.AddChild(CreateLayout(childNode, isFullscreenMode));
				}
			}
			return item;
		}
		protected virtual ILayoutItemViewModel CreateViewModel(string itemName, bool isFullscreenMode) {
			// Chooses the view model class from the item model's type string; the four map types
			// share one class, chart, scatter chart and pie also receive the DashboardItem, and an
			// unknown type falls back to a CustomItemViewModelXpf created with new rather than
			// ViewModelSource.
			var itemModel = XpfDataService.GetItemModel(itemName);
			BaseDashboardItemViewModelXpf viewModel;
			switch(itemModel.ItemType) {
				case "GROUP":
					viewModel = ViewModelSource.Create<GroupViewModelXpf>(() => new GroupViewModelXpf(this, itemName));
					break;
				case "TEXT":
					viewModel = ViewModelSource.Create<TextBoxItemViewModelXpf>(() => new TextBoxItemViewModelXpf(this, itemName));
					break;
				case "IMAGE":
					viewModel = ViewModelSource.Create<ImageItemViewModelXpf>(() => new ImageItemViewModelXpf(this, itemName));
					break;
				case "BOUNDIMAGE":
					viewModel = ViewModelSource.Create<BoundImageItemViewModelXpf>(() => new BoundImageItemViewModelXpf(this, itemName));
					break;
				case "GRID":
					viewModel = ViewModelSource.Create<GridItemViewModelXpf>(() => new GridItemViewModelXpf(this, itemName));
					break;
				case "CHART":
					viewModel = ViewModelSource.Create<ChartItemViewModelXpf>(() => new ChartItemViewModelXpf(this, itemName, itemModel.DashboardItem));
					break;
				case "SCATTERCHART":
					viewModel = ViewModelSource.Create<ScatterChartItemViewModelXpf>(() => new ScatterChartItemViewModelXpf(this, itemName, itemModel.DashboardItem));
					break;
				case "COMBOBOX":
					viewModel = ViewModelSource.Create<ComboBoxDashboardItemViewModelXpf>(() => new ComboBoxDashboardItemViewModelXpf(this, itemName));
					break;
				case "LISTBOX":
					viewModel = ViewModelSource.Create<ListBoxDashboardItemViewModelXpf>(() => new ListBoxDashboardItemViewModelXpf(this, itemName));
					break;
				case "TREEVIEW":
					viewModel = ViewModelSource.Create<TreeViewDashboardItemViewModelXpf>(() => new TreeViewDashboardItemViewModelXpf(this, itemName));
					break;
				case "RANGEFILTER":
					viewModel = ViewModelSource.Create<RangeItemViewModelXpf>(() => new RangeItemViewModelXpf(this, itemName));
					break;
				case "TREEMAP":
					viewModel = ViewModelSource.Create<TreemapItemViewModelXpf>(() => new TreemapItemViewModelXpf(this, itemName));
					break;
				case "CARD":
					viewModel = ViewModelSource.Create<CardItemViewModelXpf>(() => new CardItemViewModelXpf(this, itemName));
					break;
				case "GAUGE":
					viewModel = ViewModelSource.Create<GaugeItemViewModelXpf>(() => new GaugeItemViewModelXpf(this, itemName));
					break;
				case "PIVOT":
					viewModel = ViewModelSource.Create<PivotItemViewModelXpf>(() => new PivotItemViewModelXpf(this, itemName));
					break;
				case "CHOROPLETHMAP":
				case "GEOPOINTMAP":
				case "BUBBLEMAP":
				case "PIEMAP":
					viewModel = ViewModelSource.Create<MapItemViewModelXpf>(() => new MapItemViewModelXpf(this, itemName));
					break;
				case "PIE":
					viewModel = ViewModelSource.Create<PieItemViewModelXpf>(() => new PieItemViewModelXpf(this, itemName, itemModel.DashboardItem));
					break;
				default:
					viewModel = new CustomItemViewModelXpf(this, itemName);
					break;
			}
			// Groups are left out of interactivityItems, so they never count toward IsLoaded,
			// exports or filter values, but they still go into models and receive the print and
			// maximize flags.
			if(itemModel.ItemType != "GROUP") {
				interactivityItems[itemName] = (IDashboardInteractivityItem)viewModel;
			}
			models[itemName] = viewModel;
			viewModel.IsFullscreenMode = isFullscreenMode;
			// Fullscreen mode is set before Initialize receives the item model.
			viewModel.Initialize(itemModel);
			// Each handler reads the dashboard's event when the item fires, so subscribers added
			// after the item was created still receive drill and master-filter notifications, and
			// an event with no subscribers is skipped.
			viewModel.DrillDownPerformed += (s, e) => { if(DrillDownPerformed != null) { DrillDownPerformed(s, e); } };
			viewModel.DrillUpPerformed += (s, e) => { if(DrillUpPerformed != null) { DrillUpPerformed(s, e); } };
			viewModel.MasterFilterCleared += (s, e) => { if(MasterFilterCleared != null) { MasterFilterCleared(s, e); } };
			viewModel.MasterFilterSet += (s, e) => { if(MasterFilterSet != null) { MasterFilterSet(s, e); } };
			return viewModel;
		}
		DashboardControl IDashboardInteractivityItemProvider.DashboardControl { get { return DashboardControl; } }
		IEnumerable<string> IDashboardInteractivityItemProvider.GetItems() {
			return interactivityItems.Keys;
		}
		IDashboardInteractivityItem IDashboardInteractivityItemProvider.GetItem(string name) {
			return GetItem(name);
		}
		IDashboardInteractivityItem IDashboardInteractivityItemProvider.GetMasterItem(string name) {
			return GetMasterItem(name);
		}
		protected virtual IDashboardInteractivityItem GetMasterItem(string name) {
			return GetItem(name);
		}
		IDashboardInteractivityItem GetItem(string name) {
			// Returns null rather than throwing for an unknown name, including the name of a group
			// item.
			return interactivityItems.ContainsKey(name) ? interactivityItems[name] : (IDashboardInteractivityItem)null;
		}
		DashboardItemDataInfo IDashboardInteractivityItemProvider.GetItemData(string name, List<DashboardItemState> masterItemStates) {
			return GetItemData(name, masterItemStates);
		}
		protected virtual DashboardItemDataInfo GetItemData(string name, List<DashboardItemState> masterItemStates) {
			// Loads the item's data filtered by the given master-item states, then returns the
			// data the item now holds.
			var item = GetItem(name);
			item.LoadData(masterItemStates);
			return item.ItemData;
		}
		public override IList<string> GetPdfProperties() {
			// Returns the PDF option names used for the entire dashboard rather than the per-item
			// lists; the Excel method below does the same.
			return PdfPropertiesContainer.ExportToPdfDashboardOptions;
		}
		public override IList<string> GetExcelProperties() {
			return ExcelPropertiesContainer.ExportToExcelDashboardOptions;
		}
	}
}
