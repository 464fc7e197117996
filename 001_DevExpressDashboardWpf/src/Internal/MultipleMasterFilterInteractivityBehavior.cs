/*
 * Behavior for multiple-value master filtering without drill-down. Clicks, explicit requests and
 * double-clicks all go through SetMultipleMasterFilter. The flags show and enable multi-select,
 * show the clear-filter button and allow setting the master filter.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWpf.Internal {
	public class MultipleMasterFilterInteractivityBehavior : InteractivityBehavior {
		public override bool IsMultiSelectButtonVisible { get { return true; } }
		public override bool IsMultiSelectButtonEnabled { get { return true; } }
		public override bool IsClearMasterFilterButtonVisible { get { return true; } }
		public override bool IsSetMasterFilterEnabled { get { return true; } }

		public MultipleMasterFilterInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
			: base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			SetMultipleMasterFilter(axisPointTuples);
		}
		/// <summary>
		/// With no drill-down, a double-click on a tuple is handled like a click on that one tuple,
		/// wrapped in a one-element list.
		/// </summary>
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
			SetMultipleMasterFilter(new List<AxisPointTuple>() { axisPointTuple });
		}
		public override void SetMasterFilter(IList<AxisPointTuple> axisPointTuples) {
			SetMultipleMasterFilter(axisPointTuples);
		}
	}
}
