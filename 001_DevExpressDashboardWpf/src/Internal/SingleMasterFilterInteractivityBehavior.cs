/*
 * Behavior for single-value master filtering without drill-down. Clicks, double-clicks and
 * explicit requests all set one filter value through SetSingleMasterFilter, and a data load sets a
 * default value. The clear, drill-up and multi-select buttons are all hidden and disabled.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Designer;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWpf.Internal {
	public class SingleMasterFilterInteractivityBehavior : InteractivityBehavior {
		public override bool IsClearMasterFilterButtonVisible { get { return false; } }
		public override bool IsClearMasterFilterButtonEnabled { get { return false; } }
		public override bool IsDrillUpButtonVisible { get { return false; } }
		public override bool IsDrillUpButtonEnabled { get { return false; } }
		public override bool IsMultiSelectButtonVisible { get { return false; } }
		public override bool IsMultiSelectButtonEnabled { get { return false; } }
		public override bool IsSetMasterFilterEnabled { get { return true; } }

		public SingleMasterFilterInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
			: base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			// Only the first tuple counts, and an empty list makes indexing throw.
			SetSingleMasterFilter(axisPointTuples[0]);
		}
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
			// With no drill-down, a double-click applies the same single filter as a click.
			SetSingleMasterFilter(axisPointTuple);
		}
		public override void OnDataLoaded(MultiDimensionalData mDData) {
			// The default filter replaces the base data-load handling, which is not called.
			SetDefaultSingleMasterFilter(mDData);
		}
		public override void SetMasterFilter(IList<AxisPointTuple> axisPointTuples) {
			SetSingleMasterFilter(axisPointTuples[0]);
		}
	}
}
