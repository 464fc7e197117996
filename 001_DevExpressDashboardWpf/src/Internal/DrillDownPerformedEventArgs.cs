/*
 * Event data for one drill step: the values that make up the drill path after the step, and
 * whether the step went up. The sequence reference is stored as given, not copied.
 */
namespace DevExpress.DashboardWpf.Internal {
    using System;
    using System.Collections.Generic;

    public class DrillDownPerformedEventArgs : EventArgs {
        public IEnumerable<object> DrillDownValues { get; private set; }
        public bool IsDrillUp { get; private set; }

        public DrillDownPerformedEventArgs(IEnumerable<object> drillDownValues, bool isDrillUp) {
            this.DrillDownValues = drillDownValues;
            this.IsDrillUp = isDrillUp;
        }
    }
}
