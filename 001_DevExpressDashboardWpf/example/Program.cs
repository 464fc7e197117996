// Builds a two-item dashboard (a Categories chart that filters and drills, and a Sales card it
// filters) and drives it as the viewer does: clicks and drill actions go to the item's
// interactivity controller, and the dependency controller reloads the affected item with the
// master's state. Each step prints what the items show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardWpf.Internal;

namespace DashboardExample {
	/// <summary>
	/// Runs a scripted session: each Step performs one viewer action and then prints every item's
	/// state once loading settles.
	/// </summary>
	static class Program {
		/// <summary>
		/// Columns are category, product and amount, in that order. ExampleItem reads them by
		/// position, so the chart's dimension order must match.
		/// </summary>
		internal static readonly object[][] Sales = {
			new object[] { "Bikes", "Mountain", 120m }, new object[] { "Bikes", "Road", 80m },
			new object[] { "Clothing", "Jerseys", 30m }, new object[] { "Clothing", "Gloves", 10m },
			new object[] { "Accessories", "Helmets", 25m },
		};
		static void Main() {
			Dimension category = new Dimension { UniqueId = "category", DisplayName = "Category" };
			Dimension product = new Dimension { UniqueId = "product", DisplayName = "Product" };
			// Multiple master filter mode lets clicks select several categories, and drill-down is
			// enabled so a double-click can open a category's products.
			DataDashboardItem chart = new DataDashboardItem { ComponentName = "chart", Name = "Categories",
				InteractivityOptionsBase = new DashboardItemInteractivityOptions { MasterFilterMode = DashboardItemMasterFilterMode.Multiple, IsDrillDownEnabled = true },
				SelectionDimensionList = { category, product } };
			// The card has no selection dimensions, so it shows only the total of the rows its
			// master leaves.
			DataDashboardItem card = new DataDashboardItem { ComponentName = "card", Name = "Sales" };
			Dashboard dashboard = new Dashboard { Title = "Sales Overview" };
			dashboard.Items.Add(chart);
			dashboard.Items.Add(card);

			// Creating the viewer starts the first load; the first Step waits for it and prints
			// the unfiltered state.
			ExampleViewer viewer = new ExampleViewer(dashboard);
			Step("Dashboard loaded", viewer, () => { });
			ExampleItem chartItem = viewer.Items["chart"];
			// Tuple needs loaded data, which the previous Step's wait provides. With Bikes as the
			// chart's filter, Matches keeps two rows and the card prints total 200 over 2 rows.
			Step("Click 'Bikes' on Categories (master filter)", viewer, () => chartItem.Controller.ProcessMouseClick(new[] { chartItem.Tuple("Bikes") }));
			Step("Double-click 'Clothing' on Categories (drill down)", viewer, () => chartItem.Controller.ProcessMouseDoubleClick(chartItem.Tuple("Clothing")));
			// Points below the top need their full path. If the chart's state holds drill
			// [Clothing] and filter [Gloves], Matches leaves one row, and the card shows total 10
			// over 1 row.
			Step("Click 'Gloves' on Categories (master filter in Clothing)", viewer, () => chartItem.Controller.ProcessMouseClick(new[] { chartItem.Tuple("Clothing", "Gloves") }));
			Step("Drill up on Categories", viewer, () => chartItem.Controller.DrillUp());
			Step("Click 'Accessories' on Categories (master filter)", viewer, () => chartItem.Controller.ProcessMouseClick(new[] { chartItem.Tuple("Accessories") }));
			Step("Clear the master filter on Categories", viewer, () => chartItem.Controller.ClearMasterFilter());
		}
		static void Step(string title, ExampleViewer viewer, Action action) {
			Console.WriteLine("== " + title);
			// The action only changes the controller's state. Loads it requests are queued on the
			// dispatcher and run during WaitUntilLoaded, so printing must come after the wait.
			action();
			viewer.WaitUntilLoaded();
			foreach(ExampleItem item in viewer.Items.Values)
				Console.WriteLine("   " + item.Describe());
		}
	}

	/// <summary>
	/// Plays the dashboard control: holds the items, answers the dependency controller, and runs
	/// its loads on the dispatcher as the control does.
	/// </summary>
	class ExampleViewer : IDashboardInteractivityItemProvider {
		/// <summary>
		/// Built over the dashboard and this provider; GetItems, GetItem and GetItemData are this
		/// class's side of that exchange.
		/// </summary>
		readonly DashboardDependencyController dependencyController;
		/// <summary>
		/// Collects load errors; WaitUntilLoaded prints its message.
		/// </summary>
		readonly DashboardErrorViewModel error = new DashboardErrorViewModel();
		/// <summary>
		/// Keyed by component name, the same name ExampleItem reports as DashboardItemName.
		/// </summary>
		public readonly Dictionary<string, ExampleItem> Items = new Dictionary<string, ExampleItem>();
		public ExampleViewer(Dashboard dashboard) {
			foreach(DataDashboardItem item in dashboard.Items.OfType<DataDashboardItem>())
				Items[item.ComponentName] = new ExampleItem(item);
			dependencyController = new DashboardDependencyController(dashboard, this);
			// Requested loads are queued on the dispatcher instead of running at once. They run
			// only when the dispatcher pumps, which in this console program happens inside
			// WaitUntilLoaded.
			dependencyController.OnLoadData += (s, e) => Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => dependencyController.LoadData(error)));
			// The first load runs at once, inside the constructor.
			dependencyController.LoadData(error);
		}
		public void WaitUntilLoaded() {
			// Pumps a nested dispatcher frame so queued loads can run. A 20 ms timer ends the
			// frame once every item reports loaded or after 5 seconds, whichever comes first.
			DispatcherFrame frame = new DispatcherFrame();
			DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
			DateTime end = DateTime.Now.AddSeconds(5);
			timer.Tick += (s, e) => { if(Items.Values.All(item => item.IsLoaded) || DateTime.Now > end) frame.Continue = false; };
			timer.Start();
			Dispatcher.PushFrame(frame);
			timer.Stop();
			if(error.HasErrors)
				Console.WriteLine("   error: " + error.ErrorMessage);
		}
		/// <summary>
		/// This example has no WPF control.
		/// </summary>
		public DevExpress.DashboardWpf.DashboardControl DashboardControl { get { return null; } }
		public IEnumerable<string> GetItems() { return Items.Keys; }
		/// <summary>
		/// An unknown name gives null here, whereas GetItemData needs an existing key.
		/// </summary>
		public IDashboardInteractivityItem GetItem(string name) { return Items.ContainsKey(name) ? Items[name] : null; }
		public IDashboardInteractivityItem GetMasterItem(string name) { return GetItem(name); }
		/// <summary>
		/// Loads the named item synchronously from the given master states and returns its fresh
		/// data.
		/// </summary>
		public DashboardItemDataInfo GetItemData(string name, List<DashboardItemState> masterItemStates) {
			ExampleItem item = Items[name];
			item.LoadData(masterItemStates);
			return item.ItemData;
		}
	}
}
