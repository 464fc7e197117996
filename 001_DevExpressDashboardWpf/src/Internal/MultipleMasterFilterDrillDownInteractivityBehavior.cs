/*
 * Behavior for items that allow several master filter values together with drill-down. Clicks and
 * explicit master filter requests both go to SetMultipleMasterFilter, and a double-click drills
 * into the clicked tuple. The overridden flags show and enable multi-select, show the clear and
 * drill-up buttons, and mark drill-down as enabled and as affecting other items through the master
 * filter.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Designer;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWpf.Internal {
	public class MultipleMasterFilterDrillDownInteractivityBehavior : InteractivityBehavior {
		public override bool IsMultiSelectButtonVisible { get { return true; } }
		public override bool IsMultiSelectButtonEnabled { get { return true; } }
		public override bool IsClearMasterFilterButtonVisible { get { return true; } }
		public override bool IsDrillUpButtonVisible { get { return true; } }
		public override bool IsSetMasterFilterEnabled { get { return true; } }
		protected override bool IsDrillDownEnabled { get { return true; } }
		protected override bool IsDrillDownMasterFilterAffectsItems { get { return true; } }

		public MultipleMasterFilterDrillDownInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
			: base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			SetMultipleMasterFilter(axisPointTuples);
		}
		/// <summary>
		/// Here a double-click drills down and leaves the master filter as it is.
		/// </summary>
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
			DrillDown(axisPointTuple);
		}
		public override void SetMasterFilter(IList<AxisPointTuple> axisPointTuples) {
			SetMultipleMasterFilter(axisPointTuples);
		}
	}
}
