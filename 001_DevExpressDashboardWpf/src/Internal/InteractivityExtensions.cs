/*
 * Extension helpers on DashboardItemState that describe, compare and copy an item's interactivity
 * state. GetMasterFilterValues turns drill-down values and master filter rows into per-dimension
 * display lists through FillMasterFilterValues. IsEmpty and IsEquals inspect the range, layer,
 * master filter and drill-down parts, and Assign copies those parts into new collections.
 */
using System;
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.Service;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardWpf.Internal {
	public static class InteractivityExtensions {
		public static IList<DimensionFilterValues> GetMasterFilterValues(this DashboardItemState itemState, IList<Dimension> interactivityDimensions, bool isDrillDownEnabled, int drillDownLevel) {
			List<DimensionFilterValues> dimensionMasterFilterValues = new List<DimensionFilterValues>();
			// Drill-down values form one row, so its entries map in order onto the leading
			// dimensions. With values [A, B] and dimensions X, Y, Z, X gets A, Y gets B, and Z
			// gets nothing.
			FillMasterFilterValues(dimensionMasterFilterValues, interactivityDimensions, new List<Object[]>() { itemState.DrillDownValues.ToArray() });
			// With drill-down on, master filter rows are matched only against the dimension at the
			// current drill-down level, which must be a valid index. Otherwise the rows are
			// matched against all dimensions.
			FillMasterFilterValues(dimensionMasterFilterValues, isDrillDownEnabled ? new List<Dimension>() { interactivityDimensions[drillDownLevel] } : interactivityDimensions, itemState.MasterFilterValues);
			return dimensionMasterFilterValues;
		}
		static void FillMasterFilterValues(List<DimensionFilterValues> dimensionMasterFilterValues, IList<Dimension> interactivityDimensions, IList<Object[]> values) {
			// An empty values list adds nothing. Only min(dimension count, first row length)
			// dimensions are filled, and every row must be at least as long as the first row.
			if(values.Count > 0) {
				int count = Math.Min(interactivityDimensions.Count, values[0].Length);
				for(int i = 0; i < count; i++) {
					Dimension dimension = interactivityDimensions[i];
					DimensionFilterValues filterValues = new DimensionFilterValues() {
						Name = dimension.DisplayName,
						Truncated =  false,
						Values = new List<FormattableValue>()
					};
					List<object> list = new List<object>();
					for(int j = 0; j < values.Count; j++) {
						object value = values[j][i];
						// Each value is listed once per dimension, in order of first appearance,
						// and matching uses Equals. Rows [A, X] and [A, Y] give A once for the
						// first dimension and X, Y for the second.
						if(!list.Contains(value)) {
							list.Add(value);
							filterValues.Values.Add(new DevExpress.DashboardCommon.Service.FormattableValue() {
								Format = dimension.CreateValueFormatViewModel(),
								Type = MasterFilterValueType.Value,
								Value = value
							});
						}
					}
					dimensionMasterFilterValues.Add(filterValues);
				}
			}
		}
		/// <summary>
		/// A state is empty only when its range is empty, its layer index is zero, and both value
		/// lists are null or empty.
		/// </summary>
		public static bool IsEmpty(this DashboardItemState state) {
			if(!state.RangeFilterState.IsEmpty) return false;
			if(state.SelectedLayerIndex != 0) return false;
			if(state.MasterFilterValues != null && state.MasterFilterValues.Count > 0) return false;
			if(state.DrillDownValues != null && state.DrillDownValues.Count > 0) return false;
			return true;
		}
		/// <summary>
		/// Unlike IsEmpty, this method needs non-null value lists on both states. Each master
		/// filter row is compared element by element over this state's row length.
		/// </summary>
		public static bool IsEquals(this DashboardItemState state, DashboardItemState itemState) {
			if(itemState == null) return false;
			if(!IsRangeEquals(state.RangeFilterState, itemState.RangeFilterState)) return false;
			if(state.SelectedLayerIndex != itemState.SelectedLayerIndex) return false;
			if(state.MasterFilterValues.Count != itemState.MasterFilterValues.Count) return false;
			for(int i = 0; i < state.MasterFilterValues.Count; i++) {
				for(int j = 0; j < state.MasterFilterValues[i].Length; j++) {
					if(!state.MasterFilterValues[i][j].Equals(itemState.MasterFilterValues[i][j])) return false;
				}
			}
			if(state.DrillDownValues.Count != itemState.DrillDownValues.Count) return false;
			for(int i = 0; i < state.DrillDownValues.Count; i++) {
				if(!state.DrillDownValues[i].Equals(itemState.DrillDownValues[i])) return false;
			}
			return true;
		}
		/// <summary>
		/// Two ranges match only when the period name and both selection bounds match.
		/// </summary>
		static bool IsRangeEquals(RangeFilterState state1, RangeFilterState state2) {
			if(state1.PeriodName != state2.PeriodName) return false;
			if(state1.Selection.Minimum != state2.Selection.Minimum) return false;
			if(state1.Selection.Maximum != state2.Selection.Maximum) return false;
			return true;
		}
		/// <summary>
		/// New lists mean that adding to or removing from either state's lists later leaves the
		/// other untouched. The row arrays and values are still shared, while the range state and
		/// selection are rebuilt.
		/// </summary>
		public static void Assign(this DashboardItemState state, DashboardItemState itemState) {
			state.SelectedLayerIndex = itemState.SelectedLayerIndex;
			state.MasterFilterValues = new List<object[]>(itemState.MasterFilterValues);
			state.DrillDownValues = new List<object>(itemState.DrillDownValues);
			state.RangeFilterState = new RangeFilterState() {
				PeriodName = itemState.RangeFilterState.PeriodName,
				Selection = new RangeFilterSelection(itemState.RangeFilterState.Selection.Minimum, itemState.RangeFilterState.Selection.Maximum)
			};
		}
	}
}
