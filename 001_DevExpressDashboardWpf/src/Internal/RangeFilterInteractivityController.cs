/*
 * Keeps a range filter item's selected interval in its own DashboardItemState and reports that
 * interval as a master filter. OnDataLoaded records the data's full start and end, then sets the
 * selection to the default period when one is named and resolvable, or to the full span otherwise.
 * SetRange applies user selections and raises the master-filter-set notification only when a bound
 * actually changed. OnDataLoaded must run before members that read startValue and endValue.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Service;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.Viewer;

namespace DevExpress.DashboardWpf.Internal {
	public class RangeFilterInteractivityController : InteractivityControllerBase {
		readonly IRangeInteractivityClient interactivityClient;
		readonly DashboardItemState itemState;
		readonly RangeFilterDashboardItem range;
		/// <summary>
		/// Full span of the loaded data, filled by OnDataLoaded; both values stay null until then.
		/// </summary>
		object startValue;
		object endValue;

		public override DashboardItemState ItemState { get { return itemState; } }
		public override bool IsInteractivityEnabled { get { return true; } }
		public override bool IsClearMasterFilterButtonVisible { get { return true; } }
		public override bool IsClearMasterFilterButtonEnabled {
			get {
				if(startValue == null || endValue == null)
					return false;
				// The button is enabled only after data load and when the selection is narrower
				// than the full span. With data 1..10, a selection of 3..10 enables it and 1..10
				// does not.
				return !itemState.RangeFilterState.IsEmpty && (!startValue.Equals(itemState.RangeFilterState.Selection.Minimum) || !endValue.Equals(itemState.RangeFilterState.Selection.Maximum));
			}
		}
		public RangeFilterInteractivityController(RangeFilterDashboardItem range, IRangeInteractivityClient interactivityClient) {
			this.interactivityClient = interactivityClient;
			this.range = range;
			itemState = new DashboardItemState(range.ComponentName);
		}
		public bool SetRange(object left, object right) {
			// A changed user range also clears the period name, and only a real change raises the
			// notification.
			if(SetItemState(left, right, true)) {
				RaiseMasterFilterSet();
				return true;
			}
			return false;
		}
		public RangeFilterSelection GetCurrentRange() {
			return itemState.RangeFilterState.IsEmpty ? GetEntireRange() : new RangeFilterSelection(itemState.RangeFilterState.Selection.Minimum, itemState.RangeFilterState.Selection.Maximum);
		}
		public RangeFilterSelection GetEntireRange() {
			return new RangeFilterSelection(startValue, endValue);
		}
		public override void OnDataLoaded(MultiDimensionalData mDData) {
			base.OnDataLoaded(mDData);
			RangeClientScaleData scaleData = RangeFilterDataHelper.CreateScaleData(mDData);
			startValue = scaleData.StartValue;
			endValue = scaleData.EndValue;
			if(!string.IsNullOrEmpty(range.DefaultDateTimePeriodName)) {
				itemState.RangeFilterState.PeriodName = range.DefaultDateTimePeriodName;
				// The named period is resolved against the loaded span; a null result falls back
				// to the full span.
				object[] periodSelection = DashboardExportModelConfigurator.GetRangePeriodSelection(range, range.DefaultDateTimePeriodName, new object[] { startValue, endValue });
				if(periodSelection != null) {
					SetItemState(periodSelection[0], periodSelection[1], false);
				} else {
					SetItemState(startValue, endValue, false);
				}
			} else {
				SetItemState(startValue, endValue, false);
			}
		}
		public override IList<DimensionFilterValues> GetMasterFilterValues() {
			List<DimensionFilterValues> dimensionMasterFilterValues = new List<DimensionFilterValues>();
			Dimension argument = range.Argument;
			// Nothing is reported when there is no argument dimension or the selection covers the
			// whole span, so an unfiltered range shows no filter values.
			if(argument == null || IsRangeFilterExpanded()) {
				return dimensionMasterFilterValues;
			}
			dimensionMasterFilterValues.Add(new DevExpress.DashboardCommon.Printing.DimensionFilterValues() {
				Name = argument.DisplayName,
				Truncated = false,
				Values = new List<DevExpress.DashboardCommon.Service.FormattableValue>() {
					new DevExpress.DashboardCommon.Service.FormattableValue() {
						Type = MasterFilterValueType.Range,
						Format = interactivityClient.FormatModel,
						RangeLeft = itemState.RangeFilterState.Selection.Minimum,
						RangeRight = itemState.RangeFilterState.Selection.Maximum,
					}
				}
			});
			return dimensionMasterFilterValues;
		}
		bool IsRangeFilterExpanded() {
			return startValue.Equals(itemState.RangeFilterState.Selection.Minimum) && endValue.Equals(itemState.RangeFilterState.Selection.Maximum);
		}
		/// <summary>
		/// Each bound is updated only if object.Equals finds it different, and the method returns
		/// whether either bound changed. With current 1..5 and a request for 1..7, only Maximum
		/// changes and the result is true. Data-load callers pass false so the period name set just
		/// before survives.
		/// </summary>
		bool SetItemState(object left, object right, bool resetPeriodName) {
			bool changed = false;
			if(!object.Equals(itemState.RangeFilterState.Selection.Minimum, left)) {
				changed = true;
				itemState.RangeFilterState.Selection.Minimum = left;
			}
			if(!object.Equals(itemState.RangeFilterState.Selection.Maximum, right)) {
				changed = true;
				itemState.RangeFilterState.Selection.Maximum = right;
			}
			if(resetPeriodName && changed)
				itemState.RangeFilterState.PeriodName = null;
			return changed;
		}
		public override void Assign(InteractivityControllerBase controller) {
			base.Assign(controller);
			// The cast requires a RangeFilterInteractivityController. The copied bounds keep the
			// period name and raise no MasterFilterSet, and then the client's visual selection is
			// copied from the other controller's client.
			RangeFilterInteractivityController other = (RangeFilterInteractivityController)controller;
			object minValue = controller.ItemState.RangeFilterState.Selection.Minimum;
			object maxValue = controller.ItemState.RangeFilterState.Selection.Maximum;
			SetItemState(minValue, maxValue, false);
			interactivityClient.SetSelection(other.interactivityClient.GetSelection());
		}
		public override void ClearMasterFilter() {
			// The base class performs the clear, and listeners are notified only afterwards.
			base.ClearMasterFilter();
			RaiseMasterFilterCleared();
		}
	}
}
