/*
 * In this treemap controller, a click that reports more than one tuple is applied directly as a
 * master filter. A single-tuple click goes through the behavior's normal click handling.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DataAccess.Native;

namespace DevExpress.DashboardWpf.Internal {
	public class TreemapInteractivityController : InteractivityController {
		public TreemapInteractivityController(string[] targetAxis, IInteractivityClient interactivityClient, DataDashboardItem dataDashboardItem)
			: base(targetAxis, interactivityClient, dataDashboardItem) {
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			if(axisPointTuples.Count > 1) {
				SetMasterFilter(axisPointTuples);
			} else {
				base.ProcessMouseClick(axisPointTuples);
			}
		}
	}
}
