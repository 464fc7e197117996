/*
 * Each test runs the same three-item dashboard through a dependency controller and checks which
 * items load again and with which master states. The constructor's dashboard has a "filter" item
 * with multiple master filtering, a plain "chart", and an "ignoring" item set to ignore master
 * filters. Load attaches a counter to OnLoadData, asks the controller to load, then pumps until
 * every provider item reports loaded. The assertions read each item's Loads: one entry per load,
 * each entry holding the master states passed to that load.
 */
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWpf.Internal;
using Xunit;

namespace Dashboard.Tests {
	/// <summary>
	/// The master-to-affected graph: which items load again after a change, and with which
	/// master states.
	/// </summary>
	public class DependencyControllerTests {
		readonly DevExpress.DashboardCommon.Dashboard dashboard = new DevExpress.DashboardCommon.Dashboard();
		readonly DashboardErrorViewModel error = new DashboardErrorViewModel();
		/// <summary>
		/// Counts OnLoadData raises. The initial LoadData in Load leaves it at 0, so after one
		/// change it reads 1.
		/// </summary>
		int loadRequests;
		public DependencyControllerTests() {
			dashboard.Items.Add(Data.Item("filter", DashboardItemMasterFilterMode.Multiple, false));
			dashboard.Items.Add(Data.Item("chart", DashboardItemMasterFilterMode.None, false));
			DataDashboardItem ignoring = Data.Item("ignoring", DashboardItemMasterFilterMode.None, false);
			ignoring.InteractivityOptionsBase.IgnoreMasterFilters = true;
			dashboard.Items.Add(ignoring);
		}
		DashboardDependencyController Load(Provider provider) {
			DashboardDependencyController controller = new DashboardDependencyController(dashboard, provider);
			controller.OnLoadData += (s, e) => loadRequests++;
			controller.LoadData(error);
			// Loading finishes asynchronously, so the test pumps until every item the provider
			// serves is loaded.
			Data.Pump(() => provider.Items.Values.All(item => item.IsLoaded));
			return controller;
		}

		[Fact]
		public void MastersLoadFirstAndHandTheirNewStateToTheItemsTheyFilter() {
			Provider provider = new Provider("chart", "filter", "ignoring");
			// The selection "A" appears only after filter has loaded, so chart can only see it if
			// it loads after its master.
			provider.Items["filter"].FilterAfterLoad = new object[] { "A" };
			Load(provider);
			// Masters and the item that ignores masters are loaded with no master states.
			Assert.Empty(provider.Items["filter"].Loads.Single());
			Assert.Empty(provider.Items["ignoring"].Loads.Single());
			DashboardItemState master = provider.Items["chart"].Loads.Single().Single();
			Assert.Equal("filter", master.ItemName);
			Assert.Equal(new[] { new object[] { "A" } }, master.MasterFilterValues);
		}

		[Fact]
		public void AMasterChangeReloadsOnlyTheItemsItAffects() {
			Provider provider = new Provider("filter", "chart", "ignoring");
			DashboardDependencyController controller = Load(provider);
			provider.Items["filter"].ItemState.MasterFilterValues.Add(new object[] { "B" });

			// With the third argument true, the load request is raised at once. Only chart, which
			// filter affects, is unloaded; ignoring keeps its first load.
			provider.Items["filter"].RaiseChanged(false, true, true);
			Assert.Equal(1, loadRequests);
			Assert.False(provider.Items["chart"].IsLoaded);
			Assert.True(provider.Items["ignoring"].IsLoaded);
			controller.LoadData(error);
			Data.Pump(() => provider.Items["chart"].IsLoaded);
			Assert.Equal(2, provider.Items["chart"].Loads.Count);
			// The second load of chart carries the selection "B" added before the change.
			Assert.Equal(new object[] { "B" }, provider.Items["chart"].Loads.Last().Single().MasterFilterValues.Single());
			Assert.Single(provider.Items["filter"].Loads);
			Assert.Single(provider.Items["ignoring"].Loads);

			// With the third argument false, no request is raised immediately. It arrives only
			// once the pump has run, so the count goes from 1 to 2.
			provider.Items["filter"].RaiseChanged(false, true, false);
			Assert.Equal(1, loadRequests);
			Data.Pump(() => loadRequests > 1);
			Assert.Equal(2, loadRequests);
		}

		[Fact]
		public void TwoItemsChangedWithinTheDelayBothLoadAgain() {
			Provider provider = new Provider("filter", "chart", "ignoring");
			DashboardDependencyController controller = Load(provider);
			provider.Items["chart"].RaiseChanged(true, false, false);
			provider.Items["ignoring"].RaiseChanged(true, false, false);
			// Both changes fall within one wait, and the single pump shows both items are reloaded
			// by the next LoadData.
			Data.Pump(() => loadRequests > 0);
			controller.LoadData(error);
			Data.Pump(() => provider.Items.Values.All(item => item.IsLoaded));
			Assert.Equal(2, provider.Items["chart"].Loads.Count);
			Assert.Equal(2, provider.Items["ignoring"].Loads.Count);
		}

		[Fact]
		public void OfTwoItemsThatFilterEachOtherTheOneWithASelectionFilters() {
			dashboard.Items.Clear();
			dashboard.Items.Add(Data.Item("a", DashboardItemMasterFilterMode.Multiple, false));
			dashboard.Items.Add(Data.Item("b", DashboardItemMasterFilterMode.Multiple, false));
			Provider provider = new Provider("a", "b");
			// a and b can each filter the other. Only b has a selection, so b is the master: a
			// loads with b's state and b loads with none.
			provider.Items["b"].ItemState.MasterFilterValues.Add(new object[] { "x" });
			Load(provider);
			Assert.Equal("b", provider.Items["a"].Loads.Single().Single().ItemName);
			Assert.Empty(provider.Items["b"].Loads.Single());
		}

		[Fact]
		public void AMasterTheViewerDoesNotShowIsLeftOutOfTheGraph() {
			// The dashboard holds filter, but the provider does not serve it, so chart loads with
			// no master state.
			Provider provider = new Provider("chart", "ignoring");
			Load(provider);
			Assert.Empty(provider.Items["chart"].Loads.Single());
		}
	}
}
