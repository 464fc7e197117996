/*
 * Checks how GridInteractivityController mirrors row indexes (CurrentItem in Single mode,
 * SelectedItems in Multiple mode) into ItemState.MasterFilterValues and back, and how clicks drill
 * or filter depending on the mode and the drill-down flag. Create builds a "grid" item over both
 * dimensions, served by a GridClient, and hooks counters for MasterFilterSet and
 * MasterFilterCleared.
 */
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardWpf.Internal;
using Xunit;

namespace Dashboard.Tests {
	/// <summary>
	/// Grid selection mirrored into the item state. Rows: 0 = 2020/Q1, 1 = 2020/Q2, 2 = 2021/Q1.
	/// </summary>
	public class GridInteractivityTests {
		readonly MultiDimensionalData data = Data.YearsAndQuarters();
		readonly GridClient client;
		int filterSet, filterCleared;
		public GridInteractivityTests() {
			client = new GridClient(data);
		}
		GridInteractivityController Create(DashboardItemMasterFilterMode mode, bool drillDown) {
			GridInteractivityController controller = new GridInteractivityController(new[] { "Default" }, client, Data.Item("grid", mode, drillDown, Data.Year, Data.Quarter));
			controller.MasterFilterSet += (s, e) => filterSet++;
			controller.MasterFilterCleared += (s, e) => filterCleared++;
			return controller;
		}

		[Fact]
		public void SingleSelectionKeepsOneRowAsTheFilter() {
			GridInteractivityController controller = Create(DashboardItemMasterFilterMode.Single, false);
			// Loading in Single mode is expected to select row 0 and its values without raising
			// MasterFilterSet.
			controller.OnDataLoaded(data);
			Assert.Equal(0, controller.CurrentItem);
			Assert.Equal(new[] { new object[] { 2020, "Q1" } }, controller.ItemState.MasterFilterValues);
			Assert.Equal(0, filterSet);

			// Picking row 2 replaces the filter, raises MasterFilterSet once and sends the client
			// False,True,False.
			controller.CurrentItem = 2;
			Assert.Equal(new[] { new object[] { 2021, "Q1" } }, controller.ItemState.MasterFilterValues);
			Assert.Equal(1, filterSet);
			Assert.Equal("False,True,False", client.Changes.Single());

			// Clearing CurrentItem falls back to row 0, so Single mode never ends up without a
			// filter.
			controller.CurrentItem = null;
			Assert.Equal(0, controller.CurrentItem);
			Assert.Equal(new[] { new object[] { 2020, "Q1" } }, controller.ItemState.MasterFilterValues);
		}

		[Fact]
		public void MultipleSelectionStaysAlignedWithTheFilterValues() {
			GridInteractivityController controller = Create(DashboardItemMasterFilterMode.Multiple, false);
			// After an empty update pair, each Add or Remove on SelectedItems updates the filter
			// and raises MasterFilterSet: two adds and one remove give 3.
			controller.BeginUpdate();
			controller.EndUpdate();
			controller.SelectedItems.Add(1);
			controller.SelectedItems.Add(2);
			controller.SelectedItems.Remove(1);
			Assert.Equal(new[] { new object[] { 2021, "Q1" } }, controller.ItemState.MasterFilterValues);
			Assert.Equal(3, filterSet);

			// A later update pair is expected to leave SelectedItems at row 2 alone.
			controller.BeginUpdate();
			controller.EndUpdate();
			Assert.Equal(new[] { 2 }, controller.SelectedItems.Cast<int>());
			controller.SelectedItems.Add(0);
			Assert.Equal(new[] { new object[] { 2021, "Q1" }, new object[] { 2020, "Q1" } }, controller.ItemState.MasterFilterValues);

			// UpdateSelection replaces the selection with the rows of the given tuples, here row 1
			// only.
			controller.UpdateSelection(new[] { Data.Tuple(data, 2020, "Q2") }.ToList());
			Assert.Equal(new[] { 1 }, controller.SelectedItems.Cast<int>());
			Assert.Equal(new[] { new object[] { 2020, "Q2" } }, controller.ItemState.MasterFilterValues);

			Assert.True(controller.IsClearMasterFilterButtonEnabled);
			controller.ClearMasterFilter();
			Assert.Empty(controller.SelectedItems);
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Equal(1, filterCleared);
		}

		[Fact]
		public void WithoutFilteringAClickDrillsAndDrillUpSetsNoFilter() {
			GridInteractivityController controller = Create(DashboardItemMasterFilterMode.None, true);
			Assert.False(controller.CanSetMasterFilter);
			// Without filtering, a click on row 2 drills into its year, 2021, and sends
			// True,False,True; with two dimensions that is the last level, so no further drill is
			// possible.
			controller.ProcessMouseClick(2);
			Assert.Equal(new object[] { 2021 }, controller.ItemState.DrillDownValues);
			Assert.Equal("True,False,True", client.Changes.Single());
			Assert.False(controller.CanPerformDrillDown);

			controller.DrillUp();
			Assert.Empty(controller.ItemState.DrillDownValues);
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.True(controller.CanPerformDrillDown);
		}

		[Fact]
		public void WithFilteringDoubleClickDrillsAndDrillUpFiltersTheDrilledValue() {
			GridInteractivityController controller = Create(DashboardItemMasterFilterMode.Single, true);
			controller.OnDataLoaded(data);
			// With drill-down on, the top level filters by year only, so loading selects {2020}; a
			// single click afterwards does not drill.
			Assert.Equal(new[] { new object[] { 2020 } }, controller.ItemState.MasterFilterValues);
			controller.ProcessMouseClick(2);
			Assert.Empty(controller.ItemState.DrillDownValues);

			// A double click drills into 2021 and clears the filter.
			controller.ProcessMouseDoubleClick(2);
			Assert.Equal(new object[] { 2021 }, controller.ItemState.DrillDownValues);
			Assert.Empty(controller.ItemState.MasterFilterValues);
			Assert.Equal("True,True,True", client.Changes.Last());

			// Drilling up turns the drilled year into the filter.
			controller.DrillUp();
			Assert.Empty(controller.ItemState.DrillDownValues);
			Assert.Equal(new[] { new object[] { 2021 } }, controller.ItemState.MasterFilterValues);
		}
	}
}
