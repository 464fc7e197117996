/*
 * Behavior for single-value master filtering combined with drill-down. A click or explicit request
 * applies only the first tuple through SetSingleMasterFilter, and a double-click drills down. A
 * data load sets a default filter through SetDefaultSingleMasterFilter. The multi-select and clear
 * buttons are hidden and disabled, while drill-up is shown.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWpf.Internal {
	public class SingleMasterFilterDrillDownInteractivityBehavior : InteractivityBehavior {
		public override bool IsClearMasterFilterButtonVisible { get { return false; } }
		public override bool IsClearMasterFilterButtonEnabled { get { return false; } }
		public override bool IsMultiSelectButtonVisible { get { return false; } }
		public override bool IsMultiSelectButtonEnabled { get { return false; } }
		public override bool IsDrillUpButtonVisible { get { return true; } }
		public override bool IsSetMasterFilterEnabled { get { return true; } }
		protected override bool IsDrillDownEnabled { get { return true; } }
		protected override bool IsDrillDownMasterFilterAffectsItems { get { return true; } }

		public SingleMasterFilterDrillDownInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
			: base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			// Only the first tuple is used, so the list must hold at least one element or indexing
			// throws.
			SetSingleMasterFilter(axisPointTuples[0]);
		}
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
			DrillDown(axisPointTuple);
		}
		/// <summary>
		/// Data loads only set the default single filter here; the base OnDataLoaded is not called.
		/// </summary>
		public override void OnDataLoaded(MultiDimensionalData mDData) {
			SetDefaultSingleMasterFilter(mDData);
		}
		public override void SetMasterFilter(IList<AxisPointTuple> axisPointTuples) {
			SetSingleMasterFilter(axisPointTuples[0]);
		}
	}
}
