/*
 * Connects a data dashboard item to the drill-down controller of a new interactivity session and
 * answers the item's drill-down requests with that same controller, or null if no session was
 * created. The drill-down state is reported as one list keyed by the first target axis name, or as
 * an empty dictionary when there are no drill-down values. Setting the state turns null
 * DrillDownValues into an empty list before raising DrillDownPerformed.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Server;

namespace DevExpress.DashboardWpf.Internal {
    public abstract class ItemInteractivityController: InteractivityControllerBase {
        private readonly IDrillDownController drillDownController;
        private readonly string[] targetAxis;

        protected ItemInteractivityController(string[] targetAxis, DataDashboardItem dataDashboardItem) {
            this.targetAxis = targetAxis;
            IInteractivitySession session = InteractivityManager.CreateSession(dataDashboardItem);
            drillDownController = session != null ? session.DrillDownController : null;
            dataDashboardItem.RequestDrillDownParameters += (s, e) => e.Parameters = drillDownController;
            dataDashboardItem.RequestDrillDownController += (s, e) => e.Controller = drillDownController;
        }

        public override Dictionary<string, System.Collections.IList> GetDrillDownState() {
            var result = new Dictionary<string, System.Collections.IList>();
            var drillors = drillDownController.DrillDownUniqueValues;
            if(drillors!=null && drillors.Count>0)
                result.Add(targetAxis[0], new List<object>(drillors));
            return result;
        }

        protected void SetDrillDownState(DrillDownPerformedEventArgs e) {
            drillDownController.SetDrillDownState(new DashboardItemStateInternal() { DrillDownState = new List<object>(e.DrillDownValues ?? new object[]{}) });
            RaiseDrillDownPerformed(e);
        }
    }
}
