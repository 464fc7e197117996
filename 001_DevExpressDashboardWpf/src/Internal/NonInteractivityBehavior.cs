/*
 * Behavior that turns interactivity off: it reports IsInteractivityEnabled as false and ignores
 * both single and double clicks. All other members keep the base class behavior.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Designer;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardWpf.Internal {
	public class NonInteractivityBehavior : InteractivityBehavior {
		public override bool IsInteractivityEnabled { get { return false; } }

		public NonInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
			: base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
		}
		/// <summary>
		/// Clicks leave the filter and drill state unchanged.
		/// </summary>
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
		}
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
		}
	}
}
