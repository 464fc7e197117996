/*
 * Supplies the fixtures the interactivity tests share: a three-point year/quarter data set with
 * its two dimensions, item definitions, a dispatcher pump, recording clients for both
 * interactivity controllers, and an item and provider pair for DashboardDependencyController.
 * Clients keep what a controller pushes to them, so tests can assert on it. Provider routes
 * GetItemData to the named Item, which records the master states of each load and becomes loaded
 * only when the controller later calls its OnLoadData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardWpf.Internal;

namespace Dashboard.Tests {
	/// <summary>
	/// Years and quarters on the "Default" axis: 2020/Q1, 2020/Q2, 2021/Q1.
	/// </summary>
	static class Data {
		/// <summary>
		/// Their UniqueId values match the descriptor ids given to AddAxis and the ids GridClient
		/// looks up.
		/// </summary>
		public static readonly Dimension Year = new Dimension { UniqueId = "year", DisplayName = "Year" };
		public static readonly Dimension Quarter = new Dimension { UniqueId = "quarter", DisplayName = "Quarter" };
		public static MultiDimensionalData YearsAndQuarters() {
			MultiDimensionalData data = new MultiDimensionalData();
			// The order of the descriptors sets the path order, so every path is given as year,
			// then quarter.
			data.AddAxis("Default", new DimensionDescriptor("year", "Year"), new DimensionDescriptor("quarter", "Quarter"));
			data.AddPath("Default", 2020, "Q1");
			data.AddPath("Default", 2020, "Q2");
			data.AddPath("Default", 2021, "Q1");
			return data;
		}
		/// <summary>
		/// Wraps one axis point, found by its unique values, in a tuple; (2020) names a year point
		/// and (2020, "Q1") names a quarter point.
		/// </summary>
		public static AxisPointTuple Tuple(MultiDimensionalData data, params object[] path) {
			return new AxisPointTuple(new[] { data.GetAxisPointByUniqueValues("Default", path) });
		}
		/// <summary>
		/// The dimensions become selection dimensions in the given order; with none, the list stays
		/// empty, which the behaviour tests expect to disable interactivity.
		/// </summary>
		public static DataDashboardItem Item(string name, DashboardItemMasterFilterMode mode, bool drillDown, params Dimension[] dimensions) {
			DataDashboardItem item = new DataDashboardItem { ComponentName = name, InteractivityOptionsBase = new DashboardItemInteractivityOptions { MasterFilterMode = mode, IsDrillDownEnabled = drillDown } };
			foreach(Dimension dimension in dimensions)
				item.SelectionDimensionList.Add(dimension);
			return item;
		}
		/// <summary>
		/// Runs the dispatcher until the condition holds or two seconds pass.
		/// </summary>
		public static void Pump(Func<bool> done) {
			// Runs a nested dispatcher loop that the timer ends, and the condition is first
			// checked 10 ms in even if it already holds. On timeout Pump returns without any
			// signal, so callers learn of it only through their assertions.
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(10) };
			DateTime end = DateTime.Now.AddSeconds(2);
			timer.Tick += (s, e) => { if(done() || DateTime.Now > end) frame.Continue = false; };
			timer.Start();
			Dispatcher.PushFrame(frame);
			timer.Stop();
		}
	}

	/// <summary>
	/// Records what the controller tells the item's view.
	/// </summary>
	class Client : IInteractivityClient {
		/// <summary>
		/// Null until SetSelection runs; a copy is kept, so later changes to the caller's list do
		/// not show here.
		/// </summary>
		public List<AxisPointTuple> Selection;
		public readonly List<string> Changes = new List<string>();
		public IList<ClusterDto> ClustersContent { get { return null; } }
		public void SetSelection(List<AxisPointTuple> values) {
			Selection = new List<AxisPointTuple>(values);
		}
		public void RaiseInteractivityPerformed(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
			// Kept as "select,affected,force", for example "False,True,False".
			Changes.Add(string.Format("{0},{1},{2}", selectMasterFilterItem, selectAffectedItems, forceUpdate));
		}
	}

	/// <summary>
	/// A grid whose rows are the deepest points of the data.
	/// </summary>
	class GridClient : Client, IGridInteractivityClient {
		readonly MultiDimensionalData data;
		readonly List<AxisPoint> rows;
		public GridClient(MultiDimensionalData data) {
			this.data = data;
			rows = data.GetAxisPointsByDimensionId("quarter").ToList();
		}
		public object GetDataRowValue(int rowHandle, string dimensionId) {
			// Returns the AxisPoint of that dimension on the row's root path, not its raw value;
			// First throws when no point matches.
			return rows[rowHandle].RootPath.First(point => point.Dimension.ID == dimensionId);
		}
		public int GetValueIndex(object[] value) {
			// Compares value with the last value.Length unique values of each row's RootPath, so a
			// shorter value matches on the tail only; the first matching row wins, and -1 means no
			// row matched.
			return rows.FindIndex(row => row.RootPath.Select(p => p.UniqueValue).Skip(row.RootPath.Count - value.Length).SequenceEqual(value));
		}
		public AxisPointTuple GetTuple(object[] value) {
			return Data.Tuple(data, value);
		}
	}

	/// <summary>
	/// An item of the dependency graph that records each load and the master states it got.
	/// </summary>
	class Item : IDashboardInteractivityItem {
		public Item(string name) {
			DashboardItemName = name;
			ItemState = new DashboardItemState(name);
		}
		/// <summary>
		/// One entry per LoadData call, holding the master state list just as it was passed, so
		/// tests can count loads and inspect each one.
		/// </summary>
		public readonly List<List<DashboardItemState>> Loads = new List<List<DashboardItemState>>();
		public string DashboardItemName { get; private set; }
		public bool IsLoaded { get; set; }
		public bool IsLoading { get; set; }
		public bool HasSelection { get { return ItemState.MasterFilterValues.Count > 0; } }
		public bool IsCompleteDataNeeded { get { return false; } }
		public DashboardItemState ItemState { get; private set; }
		public DashboardItemDataInfo ItemData { get; private set; }
		public DashboardItemDataInfo CompleteItemData { get { return ItemData; } }
		public event EventHandler<ViewModelChangeEventArgs> Changed;
		public event EventHandler OnLoaded;
		/// <summary>
		/// What a load leaves in the state, as a single master filter does by default.
		/// </summary>
		public object[] FilterAfterLoad;
		/// <summary>
		/// Records the load but leaves IsLoaded alone; the item counts as loaded only once
		/// OnLoadData runs.
		/// </summary>
		public void LoadData(List<DashboardItemState> masterItemStates) {
			Loads.Add(masterItemStates);
			ItemData = new DashboardItemDataInfo();
		}
		public DashboardItemState OnLoadData(DashboardItemDataInfo result) {
			// FilterAfterLoad is applied only to an empty state, so a selection that is already
			// there survives a reload; the state returned below is what dependent items are
			// expected to receive as this item's master state.
			if(FilterAfterLoad != null && ItemState.MasterFilterValues.Count == 0)
				ItemState.MasterFilterValues.Add(FilterAfterLoad);
			IsLoading = false;
			IsLoaded = true;
			if(OnLoaded != null)
				OnLoaded(this, EventArgs.Empty);
			return ItemState;
		}
		public void RaiseChanged(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
			// Throws NullReferenceException when nothing has subscribed to Changed.
			Changed(this, new ViewModelChangeEventArgs(DashboardItemName, selectMasterFilterItem, selectAffectedItems, forceUpdate));
		}
		public void SetItemData(DashboardItemDataInfo itemData, DashboardItemDataInfo completeItemData) { ItemData = itemData; }
		public void Update(XpfItemModel itemModel) { }
		public bool Assign(IDashboardInteractivityItem item) { return false; }
		public void AssignClientState(IDashboardInteractivityItem item) { }
		public IList<DimensionFilterValues> GetMasterFilterValues() { return new List<DimensionFilterValues>(); }
	}

	class Provider : IDashboardInteractivityItemProvider {
		public readonly Dictionary<string, Item> Items = new Dictionary<string, Item>();
		public Provider(params string[] names) {
			foreach(string name in names)
				Items[name] = new Item(name);
		}
		public DevExpress.DashboardWpf.DashboardControl DashboardControl { get { return null; } }
		public IEnumerable<string> GetItems() { return Items.Keys; }
		/// <summary>
		/// Unknown names give null, and GetMasterItem uses the same lookup, so a master that is
		/// missing here comes back as null.
		/// </summary>
		public IDashboardInteractivityItem GetItem(string name) { return Items.ContainsKey(name) ? Items[name] : null; }
		public IDashboardInteractivityItem GetMasterItem(string name) { return GetItem(name); }
		public DashboardItemDataInfo GetItemData(string name, List<DashboardItemState> masterItemStates) {
			Items[name].LoadData(masterItemStates);
			return Items[name].ItemData;
		}
	}
}
