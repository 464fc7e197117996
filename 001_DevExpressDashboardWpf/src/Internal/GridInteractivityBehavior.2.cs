using DevExpress.DashboardCommon;
using System.Collections;
using System.Collections.Generic;
namespace DevExpress.DashboardWpf.Internal {
    /// <summary>
    /// Subclasses must supply item access, drill-down and update batching; other hooks default to
    /// doing nothing.
    /// </summary>
    public abstract class GridInteractivityBehavior {
        readonly IGridInteractivityController controller;
        public abstract object CurrentItem { get; set; }
        public abstract IList SelectedItems { get; }
        protected IGridInteractivityController Controller { get { return controller; } }
        /// <summary>
        /// Read through the controller on each access, never cached here.
        /// </summary>
        protected DashboardItemState ItemState { get { return controller.ItemState; } }
        protected GridInteractivityBehavior(IGridInteractivityController controller) {
            this.controller = controller;
        }
        public virtual void ClearMasterFilter() {}
        public abstract void BeforeDrillDown();
        public abstract void BeginUpdate();
        public abstract void EndUpdate();
        public virtual void OnDataLoaded() {}
        public virtual void Assign(GridInteractivityBehavior gridInteractivityBehavior) {}
        /// <summary>
        /// Only raises the controller's master-filter event; no selection is changed here.
        /// </summary>
        protected void PerformMasterFilter() {
            controller.RaiseMasterFilterSet();
        }
        public virtual void UpdateSelection(List<int> indexes) { }
    }
}
