/*
 * Checks which behaviour InteractivityController picks for each filter mode and drill-down flag,
 * and what clicks, double clicks, drill up, multi-select and clearing do to the filter and
 * drill-down values, to the events raised and to the flags the recording Client gets. Create
 * builds an item named "item" with the given dimensions and hooks the counters and the list of
 * drill events; Click wraps one path in the array a click passes.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardWpf.Internal;
using DevExpress.Xpf.Utils;
using Xunit;

namespace Dashboard.Tests {
	/// <summary>
	/// The six behaviours, each chosen by InteractivityController from the item's filter mode and
	/// drill-down flag.
	/// </summary>
	public class InteractivityBehaviorTests {
		/// <summary>
		/// xUnit creates a new instance for each test, so these counters and lists start empty in
		/// every test.
		/// </summary>
		readonly MultiDimensionalData data = Data.YearsAndQuarters();
		readonly Client client = new Client();
		int filterSet, filterCleared;
		readonly List<DrillDownPerformedEventArgs> drills = new List<DrillDownPerformedEventArgs>();

		InteractivityController Create(DashboardItemMasterFilterMode mode, bool drillDown, params Dimension[] dimensions) {
			InteractivityController controller = new InteractivityController(new[] { "Default" }, client, Data.Item("item", mode, drillDown, dimensions));
			controller.MasterFilterSet += (s, e) => filterSet++;
			controller.MasterFilterCleared += (s, e) => filterCleared++;
			controller.DrillDownPerformed += (s, e) => drills.Add(e);
			return controller;
		}
		AxisPointTuple[] Click(params object[] path) {
			return new[] { Data.Tuple(data, path) };
		}

		[Fact]
		public void WithoutFilterOrDimensionsClicksAreIgnored() {
			// In None mode without drill-down, neither a click nor a double click changes the
			// state or reaches the client.
			InteractivityController none = Create(DashboardItemMasterFilterMode.None, false, Data.Year, Data.Quarter);
			none.ProcessMouseClick(Click(2020, "Q1"));
			none.ProcessMouseDoubleClick(Data.Tuple(data, 2020));
			Assert.IsType<NonInteractivityBehavior>(none.InteractivityBehavior);
			Assert.False(none.IsInteractivityEnabled);
			Assert.Empty(none.ItemState.MasterFilterValues);
			Assert.Empty(none.ItemState.DrillDownValues);
			Assert.Empty(client.Changes);

			// Without selection dimensions, even Multiple mode with drill-down gets no behaviour.
			InteractivityController noDimensions = Create(DashboardItemMasterFilterMode.Multiple, true);
			Assert.IsType<NonInteractivityBehavior>(noDimensions.InteractivityBehavior);
		}

		[Fact]
		public void DrillDownClickDrillsToTheLastLevelAndDrillUpReturns() {
			InteractivityController controller = Create(DashboardItemMasterFilterMode.None, true, Data.Year, Data.Quarter);
			Assert.True(controller.CanPerformDrillDown);

			// A click on a year drills into it: one drill event that is not a drill-up, the flags
			// True,False,True, the drill state kept under the axis name and the text " - 2020".
			// Quarters are the last level, so drilling stops there and a further click adds no
			// drill value.
			controller.ProcessMouseClick(Click(2020));
			Assert.Equal(new object[] { 2020 }, controller.ItemState.DrillDownValues);
			Assert.False(drills.Single().IsDrillUp);
			Assert.Equal("True,False,True", client.Changes.Single());
			Assert.Equal(new object[] { 2020 }, controller.GetDrillDownState()["Default"].Cast<object>());
			Assert.Equal(" - 2020", controller.GetDrillDownText());
			Assert.False(controller.CanPerformDrillDown);
			Assert.False(controller.IsInteractivityEnabled);

			controller.ProcessMouseClick(Click(2020, "Q1"));
			Assert.Single(controller.ItemState.DrillDownValues);

			// Drilling up raises a drill-up event, sends True,True,True and empties the drill
			// state.
			controller.DrillUp();
			Assert.Empty(controller.ItemState.DrillDownValues);
			Assert.True(drills.Last().IsDrillUp);
			Assert.Equal("True,True,True", client.Changes.Last());
			Assert.Empty(controller.GetDrillDownState());
		}

		[Fact]
		public void SingleFilterSelectsTheFirstValueOnLoadAndAClickReplacesIt() {
			InteractivityController controller = Create(DashboardItemMasterFilterMode.Single, false, Data.Year, Data.Quarter);
			// Loading picks the first point, 2020/Q1, and pushes it to the client's selection
			// without a change notice; in Single mode the clear button is expected to stay hidden.
			controller.OnDataLoaded(data);
			Assert.Equal(new[] { new object[] { 2020, "Q1" } }, controller.ItemState.MasterFilterValues);
			Assert.Equal(Data.Tuple(data, 2020, "Q1"), client.Selection.Single());
			Assert.Empty(client.Changes);
			Assert.False(controller.IsClearMasterFilterButtonVisible);

			controller.ProcessMouseClick(Click(2021, "Q1"));
			Assert.Equal(new[] { new object[] { 2021, "Q1" } }, controller.ItemState.MasterFilterValues);
			Assert.Equal(1, filterSet);
			Assert.Equal("False,True,False", client.Changes.Single());

			// Clicking the selected point again keeps one value but still raises MasterFilterSet,
			// which makes 2.
			controller.ProcessMouseClick(Click(2021, "Q1"));
			Assert.Single(controller.ItemState.MasterFilterValues);
			Assert.Equal(2, filterSet);

			controller.OnDataLoaded(data);
			Assert.Equal(new[] { new object[] { 2021, "Q1" } }, controller.ItemState.MasterFilterValues);
		}

		[Fact]
		public void SingleFilterWithDrillDownFiltersOnClickAndDrillsOnDoubleClick() {
			InteractivityController controller = Create(DashboardItemMasterFilterMode.Single, true, Data.Year, Data.Quarter);
			controller.OnDataLoaded(data);
			// With drill-down on, the filter holds only the value of the current level, {2020},
			// not a full path.
			Assert.Equal(new[] { new object[] { 2020 } }, controller.ItemState.MasterFilterValues);

			controller.ProcessMouseClick(Click(2021));
			Assert.Equal(new[] { new object[] { 2021 } }, controller.ItemState.MasterFilterValues);

			controller.ProcessMouseDoubleClick(Data.Tuple(data, 2021));
			Assert.Equal(new object[] { 2021 }, controller.ItemState.DrillDownValues);
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Equal("True,True,True", client.Changes.Last());

			// After drilling into 2021, a reload picks the first quarter, which is stored as
			// {"Q1"} alone.
			controller.OnDataLoaded(data);
			Assert.Equal(new[] { new object[] { "Q1" } }, controller.ItemState.MasterFilterValues);
		}

		[Fact]
		public void MultipleFilterReplacesOnClickTogglesWithCtrlAndWaitsInMultiSelect() {
			InteractivityController controller = Create(DashboardItemMasterFilterMode.Multiple, false, Data.Year, Data.Quarter);
			controller.ProcessMouseClick(Click(2020, "Q1"));
			controller.ProcessMouseClick(Click(2020, "Q2"));
			Assert.Equal(new[] { new object[] { 2020, "Q2" } }, controller.ItemState.MasterFilterValues);
			try {
				// With Ctrl held, a click toggles: 2021/Q1 is added, then 2020/Q2 is removed. The
				// static flag is reset in finally so that it does not leak into other tests.
				KeyboardHelper.IsControlPressed = true;
				controller.ProcessMouseClick(Click(2021, "Q1"));
				Assert.Equal(2, controller.ItemState.MasterFilterValues.Count);
				controller.ProcessMouseClick(Click(2020, "Q2"));
				Assert.Equal(new[] { new object[] { 2021, "Q1" } }, controller.ItemState.MasterFilterValues);
			} finally {
				KeyboardHelper.IsControlPressed = false;
			}
			Assert.Equal(4, client.Changes.Count);

			// After the first MultiSelect call, clicks add values without notifying the client.
			// The second call commits them with one change notice and one MasterFilterSet: the 4
			// earlier clicks plus this commit make 5, and the filter holds 2021/Q1, 2020/Q1 and
			// 2020/Q2.
			controller.MultiSelect();
			controller.ProcessMouseClick(Click(2020, "Q1"));
			controller.ProcessMouseClick(Click(2020, "Q2"));
			Assert.Equal(3, controller.ItemState.MasterFilterValues.Count);
			Assert.Equal(4, client.Changes.Count);
			controller.MultiSelect();
			Assert.Equal(5, client.Changes.Count);
			Assert.Equal(5, filterSet);

			Assert.True(controller.IsClearMasterFilterButtonEnabled);
			// Clearing empties the filter and the client's selection, raises MasterFilterCleared
			// once and sends False,True,True.
			controller.ClearMasterFilter();
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Empty(client.Selection);
			Assert.Equal(1, filterCleared);
			Assert.Equal("False,True,True", client.Changes.Last());
		}

		[Fact]
		public void MultipleFilterWithDrillDownFiltersWithinTheDrilledValue() {
			InteractivityController controller = Create(DashboardItemMasterFilterMode.Multiple, true, Data.Year, Data.Quarter);
			controller.ProcessMouseClick(Click(2021));
			// The double click drills into 2020 and drops the 2021 filter that the click before
			// had set.
			controller.ProcessMouseDoubleClick(Data.Tuple(data, 2020));
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Equal(new object[] { 2020 }, controller.ItemState.DrillDownValues);

			// Inside the drilled year only the quarter, "Q2", is stored, while
			// GetMasterFilterValues reports both dimensions with the full values 2020 and Q2.
			controller.ProcessMouseClick(Click(2020, "Q2"));
			Assert.Equal(new[] { new object[] { "Q2" } }, controller.ItemState.MasterFilterValues);
			var shown = controller.GetMasterFilterValues();
			Assert.Equal(new[] { "Year", "Quarter" }, shown.Select(v => v.Name));
			Assert.Equal(new object[] { 2020, "Q2" }, shown.Select(v => v.Values.Single().Value));

			controller.DrillUp();
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Empty(controller.ItemState.DrillDownValues);
		}
	}
}
