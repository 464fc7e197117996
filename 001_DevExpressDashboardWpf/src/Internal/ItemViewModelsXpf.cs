/*
 * Declares the WPF view models for each dashboard item kind. Data items share
 * DataItemViewModelXpf, which loads data through XpfDataService, forwards element clicks to the
 * base's mouse handling and stores the selections the controller sets. Each kind names its item
 * type and picks its PDF export option list; grid, range filter, map and treemap also build their
 * own interactivity controller. The grid turns the loaded axis into leaf rows and answers its
 * controller's row lookups against them, and the range item keeps its own range selection and
 * raises changes when the range moves or is cleared. Text, image, group and custom items derive
 * straight from the base and carry no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// An item that shows data: it loads its data from the data service, passes the view's clicks
	/// to its controller, and keeps the selection the controller sets for the view to show.
	/// </summary>
	public abstract class DataItemViewModelXpf : BaseDashboardItemViewModelXpf {
		protected DataItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		/// <summary>
		/// Null until the first SetSelection call; after that, a copy of the list the controller
		/// set.
		/// </summary>
		public List<AxisPointTuple> Selection { get; private set; }
		public override DashboardLayoutItem CreateLayoutItem() {
			return new DashboardLayoutItem(this);
		}
		public void OnElementClick(IList<AxisPointTuple> axisPointTuples) {
			ProcessMouseClick(axisPointTuples);
		}
		public void OnElementDoubleClick(MouseButtonEventArgs args, AxisPointTuple axisPointTuple) {
			ProcessMouseDoubleClick(args, axisPointTuple);
		}
		/// <summary>
		/// All data items load through the same service call, passing their XpfItemState.
		/// </summary>
		protected override DashboardItemDataInfo LoadDataCore(XpfItemState state) {
			return XpfDataService.GetItemData(state);
		}
		protected override void SetSelection(List<AxisPointTuple> values) {
			// Copying keeps the view's selection apart from later changes to the controller's
			// list, and the notification lets bindings redraw it.
			Selection = new List<AxisPointTuple>(values);
			RaisePropertyChanged("Selection");
		}
	}
	public class GridItemViewModelXpf : DataItemViewModelXpf, IGridInteractivityClient {
		/// <summary>
		/// Leaf points of the last loaded data, indexed by row handle; RowsController replaces the
		/// whole list on every load.
		/// </summary>
		List<AxisPoint> rows = new List<AxisPoint>();
		public GridItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Grid; } }
		/// <summary>
		/// One row per deepest point of the axis, in data order.
		/// </summary>
		public IList<AxisPoint> Rows { get { return rows; } }
		/// <summary>
		/// Null while no controller exists, which is why the row handlers check it before use.
		/// </summary>
		GridInteractivityController GridController { get { return (GridInteractivityController)InteractivityController; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfGridOptions;
		}
		protected override InteractivityControllerBase CreateInteractivityController(DataDashboardItem dataDashboardItem) {
			// RowsController makes sure rows are rebuilt before the grid controller handles new
			// data.
			return new RowsController(this, dataDashboardItem);
		}
		/// <summary>
		/// Rows follow the data the controller is handed: its behaviour maps rows and kept values
		/// against them from then on, also in BeginUpdate and EndUpdate when OnDataLoaded runs later.
		/// </summary>
		class RowsController : GridInteractivityController {
			readonly GridItemViewModelXpf owner;
			public RowsController(GridItemViewModelXpf owner, DataDashboardItem dataDashboardItem) : base(owner.TargetAxis, owner, dataDashboardItem) {
				this.owner = owner;
			}
			public override void OnDataLoaded(MultiDimensionalData mDData) {
				owner.rows = new List<AxisPoint>();
				// Null or empty data leaves the grid with zero rows.
				if(mDData != null && !mDData.IsEmpty)
					owner.CollectRows(mDData.GetAxisRoot(owner.TargetAxis[0]));
				// Rows are filled before the base call, so the controller's own load handling maps
				// against the new rows.
				base.OnDataLoaded(mDData);
			}
		}
		/// <summary>
		/// rowHandle is an index into Rows.
		/// </summary>
		public void OnRowClick(int rowHandle) {
			if(GridController != null)
				GridController.ProcessMouseClick(rowHandle);
		}
		public void OnRowDoubleClick(int rowHandle) {
			if(GridController != null)
				GridController.ProcessMouseDoubleClick(rowHandle);
		}
		/// <summary>
		/// Each inner sequence is one row's values; they are turned into tuples that update the
		/// controller's selection.
		/// </summary>
		public override void SetUserMasterFilter(IEnumerable<IEnumerable<object>> rows) {
			if(GridController != null)
				GridController.UpdateSelection(GetTuples(rows));
		}
		/// <summary>
		/// BeginUpdate and EndUpdate run back to back, and only then is Rows announced, so the view
		/// reads rows after the controller has updated.
		/// </summary>
		protected override void OnDataLoaded(DashboardItemDataInfo result) {
			if(GridController != null)
				GridController.BeginUpdate();
			if(GridController != null)
				GridController.EndUpdate();
			RaisePropertyChanged("Rows");
		}
		/// <summary>
		/// Walks depth-first and keeps only points with no children. A root holding Bikes over
		/// Mountain and Road, and Clothing over Jerseys and Gloves, gives the rows Mountain, Road,
		/// Jerseys, Gloves, in that order.
		/// </summary>
		void CollectRows(AxisPoint point) {
			foreach(AxisPoint child in point.ChildItems) {
				if(child.ChildItems.Count == 0)
					rows.Add(child);
				else
					CollectRows(child);
			}
		}
		/// <summary>
		/// Returns the point on the row's root path whose dimension ID matches, or null when none
		/// does.
		/// </summary>
		object IGridInteractivityClient.GetDataRowValue(int rowHandle, string dimensionId) {
			return rows[rowHandle].RootPath.FirstOrDefault(point => point.Dimension.ID == dimensionId);
		}
		/// <summary>
		/// The first row whose path ends with the values, or -1.
		/// </summary>
		int IGridInteractivityClient.GetValueIndex(object[] value) {
			// Compares trailing values: a row with path [Bikes, Road] matches [Road] and [Bikes,
			// Road] but not [Bikes]. A value longer than the path never matches.
			return rows.FindIndex(row => {
				object[] path = row.RootPath.Select(point => point.UniqueValue).ToArray();
				return path.Length >= value.Length && path.Skip(path.Length - value.Length).SequenceEqual(value);
			});
		}
		AxisPointTuple IGridInteractivityClient.GetTuple(object[] value) {
			// Looks up the full unique-value path on the first target axis; an unknown path gives
			// null instead of a tuple.
			AxisPoint point = MultiDimensionalData.GetAxisPointByUniqueValues(TargetAxis[0], value);
			return point != null ? new AxisPointTuple(new[] { point }) : null;
		}
	}
	public class RangeItemViewModelXpf : DataItemViewModelXpf, IRangeInteractivityClient {
		/// <summary>
		/// The last range shown, as minimum and maximum; OnDataLoaded resets it from the controller
		/// after every load.
		/// </summary>
		Tuple<object, object> selection;
		public RangeItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.RangeFilter; } }
		/// <summary>
		/// Casts the base's controller, which CreateInteractivityController creates as a
		/// RangeFilterInteractivityController.
		/// </summary>
		RangeFilterInteractivityController RangeController { get { return (RangeFilterInteractivityController)InteractivityController; } }
		/// <summary>
		/// Set only when the controller is created; FormatModel reads it, and DateTimePeriodNames
		/// gives null until then.
		/// </summary>
		RangeFilterDashboardItem RangeItem { get; set; }
		/// <summary>
		/// Argument values use the argument's own format, or a default one when the item has no
		/// argument.
		/// </summary>
		public ValueFormatViewModel FormatModel { get { return RangeItem.Argument != null ? RangeItem.Argument.CreateValueFormatViewModel() : new ValueFormatViewModel(); } }
		public override string[] DateTimePeriodNames { get { return RangeItem != null ? RangeItem.DateTimePeriods.Select(period => period.Name).ToArray() : null; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfRangeFilterOptions;
		}
		protected override InteractivityControllerBase CreateInteractivityController(DataDashboardItem dataDashboardItem) {
			// Stored first, because the controller and later period lookups both read this item.
			RangeItem = (RangeFilterDashboardItem)dataDashboardItem;
			RangeFilterInteractivityController controller = new RangeFilterInteractivityController(RangeItem, this);
			// A cleared range shows the whole data again: the item reloads with the items it filters.
			controller.MasterFilterCleared += (s, e) => RaiseChanged(true, true, true);
			return controller;
		}
		public override RangeFilterSelection GetCurrentRange() {
			return RangeController.GetCurrentRange();
		}
		/// <summary>
		/// The view's range changed: the items it filters load again.
		/// </summary>
		public void SetRange(object left, object right) {
			// The filtered items are told to reload only when the controller's SetRange returns
			// true.
			if(RangeController.SetRange(left, right))
				RaiseChanged(false, true, false);
		}
		public override void SelectDateTimePeriodInternal(string name) {
			// Periods are computed against the whole data range, so a given name yields the same
			// bounds whatever is currently selected.
			RangeFilterSelection entireRange = RangeController.GetEntireRange();
			object[] period = DashboardExportModelConfigurator.GetRangePeriodSelection(RangeItem, name, new[] { entireRange.Minimum, entireRange.Maximum });
			// A null period leaves the range, the state and the selection unchanged.
			if(period != null) {
				SetRange(period[0], period[1]);
				// The state keeps the period's name alongside the range, and the view is given the
				// period's bounds as its selection.
				ItemState.RangeFilterState.PeriodName = name;
				SetSelection(Tuple.Create(period[0], period[1]));
			}
		}
		protected override void OnDataLoaded(DashboardItemDataInfo result) {
			// After every load the view shows the controller's current range, replacing whatever
			// it held before.
			RangeFilterSelection range = RangeController.GetCurrentRange();
			SetSelection(Tuple.Create(range.Minimum, range.Maximum));
		}
		public void SetSelection(Tuple<object, object> selection) {
			this.selection = selection;
			// Announced under the name RangeSelection; GetSelection returns the same pair.
			RaisePropertyChanged("RangeSelection");
		}
		public Tuple<object, object> GetSelection() {
			return selection;
		}
	}
	public class MapItemViewModelXpf : DataItemViewModelXpf {
		public MapItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Map; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfMapOptions;
		}
		protected override InteractivityControllerBase CreateInteractivityController(DataDashboardItem dataDashboardItem) {
			// Map and treemap controllers read the item's target axis and use this view model as
			// their client.
			return new MapInteractivityController(TargetAxis, this, dataDashboardItem);
		}
	}
	public class TreemapItemViewModelXpf : DataItemViewModelXpf {
		public TreemapItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Treemap; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfTreemapOptions;
		}
		protected override InteractivityControllerBase CreateInteractivityController(DataDashboardItem dataDashboardItem) {
			return new TreemapInteractivityController(TargetAxis, this, dataDashboardItem);
		}
	}
	public class ChartItemViewModelXpf : DataItemViewModelXpf {
		/// <summary>
		/// Chart and pie keep the dashboard item passed in and build no controller of their own
		/// here.
		/// </summary>
		public ChartItemViewModelXpf(object parent, string itemName, DashboardItem dashboardItem) : base(parent, itemName) {
			DashboardItem = dashboardItem;
		}
		public DashboardItem DashboardItem { get; private set; }
		public override DashboardItemType ItemType { get { return DashboardItemType.Chart; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfChartOptions;
		}
	}
	public class ScatterChartItemViewModelXpf : ChartItemViewModelXpf {
		public ScatterChartItemViewModelXpf(object parent, string itemName, DashboardItem dashboardItem) : base(parent, itemName, dashboardItem) {
		}
		/// <summary>
		/// Differs from the chart only in its item type.
		/// </summary>
		public override DashboardItemType ItemType { get { return DashboardItemType.ScatterChart; } }
	}
	public class PieItemViewModelXpf : DataItemViewModelXpf {
		public PieItemViewModelXpf(object parent, string itemName, DashboardItem dashboardItem) : base(parent, itemName) {
			DashboardItem = dashboardItem;
		}
		public DashboardItem DashboardItem { get; private set; }
		public override DashboardItemType ItemType { get { return DashboardItemType.Pie; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfPiesOptions;
		}
	}
	/// <summary>
	/// Card, gauge, pivot and bound image differ only in item type and PDF option list.
	/// </summary>
	public class CardItemViewModelXpf : DataItemViewModelXpf {
		public CardItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Card; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfCardsOptions;
		}
	}
	public class GaugeItemViewModelXpf : DataItemViewModelXpf {
		public GaugeItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Gauge; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfGaugesOptions;
		}
	}
	public class PivotItemViewModelXpf : DataItemViewModelXpf {
		public PivotItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Pivot; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfPivotOptions;
		}
	}
	public class BoundImageItemViewModelXpf : DataItemViewModelXpf {
		public BoundImageItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.BoundImage; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfBoundImageOptions;
		}
	}
	/// <summary>
	/// The filter elements export like a text box.
	/// </summary>
	public class ComboBoxDashboardItemViewModelXpf : DataItemViewModelXpf {
		public ComboBoxDashboardItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.ComboBox; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfTextBoxOptions;
		}
	}
	public class ListBoxDashboardItemViewModelXpf : DataItemViewModelXpf {
		public ListBoxDashboardItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.ListBox; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfTextBoxOptions;
		}
	}
	public class TreeViewDashboardItemViewModelXpf : DataItemViewModelXpf {
		public TreeViewDashboardItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.TreeView; } }
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfTextBoxOptions;
		}
	}
	/// <summary>
	/// The items below show no data of their own.
	/// </summary>
	public class TextBoxItemViewModelXpf : BaseDashboardItemViewModelXpf {
		/// <summary>
		/// Derives from the base directly, so it has no data loading, selection or element click
		/// handling.
		/// </summary>
		public TextBoxItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Text; } }
		public override DashboardLayoutItem CreateLayoutItem() {
			return new DashboardLayoutItem(this);
		}
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfTextBoxOptions;
		}
	}
	public class ImageItemViewModelXpf : BaseDashboardItemViewModelXpf {
		public ImageItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Image; } }
		public override DashboardLayoutItem CreateLayoutItem() {
			return new DashboardLayoutItem(this);
		}
		public override IList<string> GetPdfProperties() {
			return PdfPropertiesContainer.ExportToPdfImageOptions;
		}
	}
	public class GroupViewModelXpf : BaseDashboardItemViewModelXpf {
		public GroupViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Group; } }
		public override DashboardLayoutItem CreateLayoutItem() {
			return new DashboardLayoutItem(this);
		}
		public override IList<string> GetPdfProperties() {
			// A group exports with the dashboard-level options.
			return PdfPropertiesContainer.ExportToPdfDashboardOptions;
		}
	}
	public class CustomItemViewModelXpf : BaseDashboardItemViewModelXpf {
		public CustomItemViewModelXpf(object parent, string itemName) : base(parent, itemName) {
		}
		public override DashboardItemType ItemType { get { return DashboardItemType.Custom; } }
		public override DashboardLayoutItem CreateLayoutItem() {
			return new DashboardLayoutItem(this);
		}
		public override IList<string> GetPdfProperties() {
			// A custom item exports with the image options.
			return PdfPropertiesContainer.ExportToPdfImageOptions;
		}
	}
}
