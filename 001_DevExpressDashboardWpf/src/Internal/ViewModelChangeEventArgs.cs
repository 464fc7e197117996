/*
 * Event data naming a dashboard item, with the same three flags that InteractivityBehavior passes
 * to RaiseInteractivityPerformed: select the master filter item, select affected items, and force
 * an update. Values are set only by the constructor.
 */
namespace DevExpress.DashboardWpf.Internal {
    using System;

    public class ViewModelChangeEventArgs : EventArgs {
        public string ItemName { get; private set; }
        public bool SelectMasterFilterItem { get; private set; }
        public bool SelectAffectedItems { get; private set; }
        public bool ForceUpdate { get; private set; }
        public ViewModelChangeEventArgs(string itemName, bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
            ItemName = itemName;
            SelectMasterFilterItem = selectMasterFilterItem;
            SelectAffectedItems = selectAffectedItems;
            ForceUpdate = forceUpdate;
        }
    }
}
