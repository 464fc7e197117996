/*
 * An interactivity behavior that drills down on both a single click and a double click, using the
 * base class's DrillDown. The drill-up button is always shown. Interactivity counts as enabled
 * only while CanDrillDown reports that a deeper level remains.
 */
namespace DevExpress.DashboardWpf.Internal {
    using System.Collections.Generic;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.Native;
    using DevExpress.DashboardCommon.ViewerData;

    public class DrillDownInteractivityBehavior : InteractivityBehavior {
        public override bool IsDrillUpButtonVisible {
            get { return true; }
        }
        protected override bool IsDrillDownEnabled {
            get { return true; }
        }
        public override bool IsInteractivityEnabled {
            get { return CanDrillDown(); }
        }

        public DrillDownInteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer)
            : base(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) {
        }

        /// <summary>
        /// Expects at least one tuple. Only the first one drives the drill-down, so an empty list
        /// fails on the index.
        /// </summary>
        public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
            DrillDown(axisPointTuples[0]);
        }
        public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
            DrillDown(axisPointTuple);
        }
    }
}
