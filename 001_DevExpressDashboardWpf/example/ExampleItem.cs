/*
 * Stands in for a dashboard item view model over the in-memory sales table. LoadData keeps the
 * sales rows that every master state lets through and builds one "Default" axis from the item's
 * selection dimensions, going one level below the item's own drill path, then stores the result as
 * item data. The interactivity controller is created on that same axis name, so Tuple lookups,
 * clicks and drill actions all address it. After a load, OnLoadData passes the data to the
 * controller, marks the item loaded and fires OnLoaded. Describe then prints what the item shows,
 * selects and filters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DashboardWpf.Internal;

namespace DashboardExample {
	/// <summary>
	/// Plays an item view model: loads its data from the sales rows the master states leave,
	/// shows the drill level its own state asks for, and reports its controller's changes.
	/// </summary>
	class ExampleItem : IDashboardInteractivityItem, IInteractivityClient {
		/// <summary>
		/// The dashboard item this model plays; its selection dimensions shape the axis and its
		/// names appear in the printed text.
		/// </summary>
		readonly DataDashboardItem item;
		/// <summary>
		/// Selection last set by the controller; OnLoadData empties it, and Describe lists the
		/// first axis point of each tuple.
		/// </summary>
		List<AxisPointTuple> selection = new List<AxisPointTuple>();
		/// <summary>
		/// Sales rows left by the master states at the last load; Describe totals them for an item
		/// with no dimensions.
		/// </summary>
		List<object[]> rows = new List<object[]>();
		public ExampleItem(DataDashboardItem item) {
			this.item = item;
			// The axis name "Default" must match the one LoadData and Tuple use, or the controller
			// finds no points.
			Controller = new InteractivityController(new[] { "Default" }, this, item);
		}
		public InteractivityController Controller { get; private set; }
		public string DashboardItemName { get { return item.ComponentName; } }
		public bool IsLoaded { get; set; }
		public bool IsLoading { get; set; }
		/// <summary>
		/// True while the controller's state holds at least one master filter value.
		/// </summary>
		public bool HasSelection { get { return ItemState.MasterFilterValues.Count > 0; } }
		public bool IsCompleteDataNeeded { get { return false; } }
		public DashboardItemState ItemState { get { return Controller.ItemState; } }
		public DashboardItemDataInfo ItemData { get; private set; }
		/// <summary>
		/// No separate complete data is kept: IsCompleteDataNeeded is false, so both properties
		/// return the same data.
		/// </summary>
		public DashboardItemDataInfo CompleteItemData { get { return ItemData; } }
		public event EventHandler<ViewModelChangeEventArgs> Changed;
		public event EventHandler OnLoaded;

		/// <summary>
		/// Finds the axis point by its unique values from the top level, so a product needs its
		/// category too, as in Tuple("Clothing", "Gloves"). It needs data that is already loaded.
		/// </summary>
		public AxisPointTuple Tuple(params object[] path) {
			return new AxisPointTuple(new[] { ItemData.MDData.GetAxisPointByUniqueValues("Default", path) });
		}
		public void LoadData(List<DashboardItemState> masterItemStates) {
			// A row is kept only when every master state passes it; with no master states All is
			// true and every row stays.
			rows = Program.Sales.Where(row => masterItemStates.All(state => Matches(row, state))).ToList();
			MultiDimensionalData data = new MultiDimensionalData();
			// The axis dimensions follow the item's selection dimensions in order. That order must
			// match the sales columns, which Matches and Describe read by position.
			data.AddAxis("Default", item.SelectionDimensionList.Select(d => new DimensionDescriptor(d.UniqueId, d.DisplayName)).ToArray());
			List<object> drillDown = ItemState.DrillDownValues;
			// Keeps rows on the item's own drill path and adds each one as a path one level deeper
			// than that path, capped at the dimension count. With no drill a chart row adds
			// [Bikes]; drilled into Clothing it adds [Clothing, Gloves]; an item with no
			// dimensions adds an empty path.
			foreach(object[] row in rows.Where(row => drillDown.Select((value, i) => Equals(row[i], value)).All(equal => equal)))
				data.AddPath("Default", row.Take(Math.Min(drillDown.Count + 1, item.SelectionDimensionList.Count)).ToArray());
			// The view model is created fresh from the item on every load.
			ItemData = new DashboardItemDataInfo { MDData = data, ViewModel = item.CreateViewModel() };
		}
		/// <summary>
		/// A row passes a master's state when it lies on the master's drill path and, if the master
		/// filters, its values below that path are among the filter's.
		/// </summary>
		static bool Matches(object[] row, DashboardItemState state) {
			// Filter values are compared from the column right after the master's drill path.
			int depth = state.DrillDownValues.Count;
			if(!state.DrillDownValues.Select((value, i) => Equals(row[i], value)).All(equal => equal))
				return false;
			// Example: a master drilled into Clothing with filter [Gloves] keeps Clothing/Gloves,
			// because row[0] matches the path and row[1] matches the filter. It drops
			// Clothing/Jerseys and every Bikes row.
			return state.MasterFilterValues.Count == 0 || state.MasterFilterValues.Any(filter => filter.Select((value, i) => Equals(row[depth + i], value)).All(equal => equal));
		}
		public DashboardItemState OnLoadData(DashboardItemDataInfo result) {
			// New data shows no selection until the controller sets one again.
			selection = new List<AxisPointTuple>();
			// The controller gets the new data before the flags change and OnLoaded fires, so
			// anyone reacting to them sees its updated state.
			Controller.OnDataLoaded(result.MDData);
			IsLoading = false;
			IsLoaded = true;
			if(OnLoaded != null)
				OnLoaded(this, EventArgs.Empty);
			// Returns the controller's state after it has seen the data.
			return ItemState;
		}
		public string Describe() {
			// An item without dimensions, like the card, prints the sum of the amount column; with
			// Bikes filtered that is total 200 over 2 rows.
			if(item.SelectionDimensionList.Count == 0)
				return string.Format("{0}: total {1} over {2} rows", item.Name, rows.Sum(row => (decimal)row[2]), rows.Count);
			// Lists the points of the dimension at the current drill level, held to the last
			// dimension: categories at the top, products after one drill-down.
			string points = string.Join(", ", ItemData.MDData.GetAxisPointsByDimensionId(item.SelectionDimensionList[Math.Min(ItemState.DrillDownValues.Count, item.SelectionDimensionList.Count - 1)].UniqueId).Select(p => p.UniqueValue));
			string filter = string.Join("; ", GetMasterFilterValues().Select(v => v.Name + " = " + string.Join(", ", v.Values)));
			return string.Format("{0}{1}: shows [{2}], selected [{3}], filter [{4}]", item.Name, Controller.GetDrillDownText(), points,
				string.Join(", ", selection.Select(t => t.AxisPoints[0].UniqueValue)), filter);
		}
		/// <summary>
		/// Complete data is ignored, which matches CompleteItemData returning ItemData.
		/// </summary>
		public void SetItemData(DashboardItemDataInfo itemData, DashboardItemDataInfo completeItemData) { ItemData = itemData; }
		public void Update(XpfItemModel itemModel) { }
		/// <summary>
		/// The example keeps no view model state, so no other model can be assigned and false is
		/// returned.
		/// </summary>
		public bool Assign(IDashboardInteractivityItem item) { return false; }
		public void AssignClientState(IDashboardInteractivityItem item) { }
		public IList<DimensionFilterValues> GetMasterFilterValues() { return Controller.GetMasterFilterValues(); }
		public IList<ClusterDto> ClustersContent { get { return null; } }
		/// <summary>
		/// Copies the list, so later changes to the caller's list do not alter the stored
		/// selection.
		/// </summary>
		public void SetSelection(List<AxisPointTuple> values) { selection = new List<AxisPointTuple>(values); }
		/// <summary>
		/// Forwards the controller's request as a Changed event carrying this item's name and the
		/// three flags as given.
		/// </summary>
		public void RaiseInteractivityPerformed(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
			if(Changed != null)
				Changed(this, new ViewModelChangeEventArgs(DashboardItemName, selectMasterFilterItem, selectAffectedItems, forceUpdate));
		}
	}
}
