/*
 * Tests the range filter controller's master filter over a day axis. The test class is itself the
 * controller's IRangeInteractivityClient, and its selection members do nothing, so the results are
 * read from the controller's ItemState and methods. The data has one "Default" axis with the days
 * 5, 1, 10 and 3. Create wires the controller's set and cleared events to counters before
 * OnDataLoaded is called. Each test follows the same flow: load, then change the range, pick a
 * default period or clear, then check the state, the filter values and the event counts.
 */
using System;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Service;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DashboardWpf.Internal;
using Xunit;

namespace Dashboard.Tests {
	/// <summary>
	/// The range filter over the days 1 to 10.
	/// </summary>
	public class RangeFilterTests : IRangeInteractivityClient {
		/// <summary>
		/// The range item whose argument is the "day" dimension that the data axis uses.
		/// </summary>
		readonly RangeFilterDashboardItem range = new RangeFilterDashboardItem { ComponentName = "range", Argument = new Dimension { UniqueId = "day", DisplayName = "Day" } };
		readonly MultiDimensionalData data = new MultiDimensionalData();
		/// <summary>
		/// Counts of MasterFilterSet and MasterFilterCleared events.
		/// </summary>
		int filterSet, filterCleared;
		public RangeFilterTests() {
			data.AddAxis("Default", new DimensionDescriptor("day", "Day"));
			// The days are added out of order, yet the whole range is 1 to 10, so it comes from
			// the smallest and largest values, not the first and last added.
			foreach(int day in new[] { 5, 1, 10, 3 })
				data.AddPath("Default", day);
		}
		public ValueFormatViewModel FormatModel { get { return new ValueFormatViewModel(); } }
		public void SetSelection(Tuple<object, object> selection) { }
		public Tuple<object, object> GetSelection() { return null; }
		RangeFilterInteractivityController Create() {
			RangeFilterInteractivityController controller = new RangeFilterInteractivityController(range, this);
			controller.MasterFilterSet += (s, e) => filterSet++;
			controller.MasterFilterCleared += (s, e) => filterCleared++;
			return controller;
		}

		[Fact]
		public void AChangedRangeIsTheFilterAndTheWholeRangeIsNone() {
			RangeFilterInteractivityController controller = Create();
			controller.OnDataLoaded(data);
			Assert.Equal(1, controller.ItemState.RangeFilterState.Selection.Minimum);
			Assert.Equal(10, controller.ItemState.RangeFilterState.Selection.Maximum);
			Assert.Empty(controller.GetMasterFilterValues());
			Assert.False(controller.IsClearMasterFilterButtonEnabled);

			// SetRange returns true only when the range actually changes. Repeating 3 to 7 returns
			// false and raises no second event, so filterSet stays at 1.
			Assert.True(controller.SetRange(3, 7));
			Assert.False(controller.SetRange(3, 7));
			Assert.Equal(1, filterSet);
			Assert.True(controller.IsClearMasterFilterButtonEnabled);
			// The filter is one Range value whose ends are the chosen 3 and 7.
			FormattableValue value = controller.GetMasterFilterValues().Single().Values.Single();
			Assert.Equal(MasterFilterValueType.Range, value.Type);
			Assert.Equal(3, value.RangeLeft);
			Assert.Equal(7, value.RangeRight);
			Assert.Equal(3, controller.GetCurrentRange().Minimum);
		}

		[Fact]
		public void TheDefaultPeriodIsSelectedOnLoadUntilTheUserChangesTheRange() {
			// A period of 4 to 6, named as the default, is selected on load, and PeriodName
			// records it.
			range.DateTimePeriods.Add(new DateTimePeriod { Name = "Middle", Start = 4, End = 6 });
			range.DefaultDateTimePeriodName = "Middle";
			RangeFilterInteractivityController controller = Create();
			controller.OnDataLoaded(data);
			Assert.Equal("Middle", controller.ItemState.RangeFilterState.PeriodName);
			Assert.Equal(4, controller.GetCurrentRange().Minimum);
			Assert.Equal(6, controller.GetCurrentRange().Maximum);

			// Any range set by hand clears PeriodName, even one that contains the period.
			controller.SetRange(2, 8);
			Assert.Null(controller.ItemState.RangeFilterState.PeriodName);
		}

		[Fact]
		public void ClearingShowsTheWholeRangeAgain() {
			RangeFilterInteractivityController controller = Create();
			controller.OnDataLoaded(data);
			controller.SetRange(3, 7);
			// Clearing empties the state, restores the full 1 to 10 range and raises
			// MasterFilterCleared exactly once.
			controller.ClearMasterFilter();
			Assert.True(controller.ItemState.RangeFilterState.IsEmpty);
			Assert.True(controller.ItemState.IsEmpty());
			Assert.False(controller.IsClearMasterFilterButtonEnabled);
			Assert.Equal(1, controller.GetCurrentRange().Minimum);
			Assert.Equal(10, controller.GetCurrentRange().Maximum);
			Assert.Equal(1, filterCleared);
		}
	}
}
