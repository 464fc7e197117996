/*
 * Coordinates master filtering and drill-down for a grid item, keeping the filter entries and the
 * drill path as raw values in its own DashboardItemState. The constructor picks a grid behavior
 * from the master filter mode. Selection, the current item, update batching and data-load handling
 * are delegated to that behavior. Clicks drill only when master filtering is Disabled; double
 * clicks drill whenever CanPerformDrillDown allows. Drilling down and up moves values between the
 * drill path and the filter and shifts drillDownLevel. It then publishes the new drill state
 * through SetDrillDownState and asks the selection client to raise an interactivity notification.
 */
namespace DevExpress.DashboardWpf.Internal {
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.Printing;
    using DevExpress.DashboardCommon.ViewerData;
    using DevExpress.DashboardCommon.ViewModel;
    using System;
    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;

    public class GridInteractivityController : ItemInteractivityController, IGridInteractivityController {
        readonly IGridInteractivityClient selectionClient;
        readonly DashboardItemState itemState;
        readonly DashboardItemMasterFilterMode masterFilterMode;
        readonly bool isDrillDownEnabled;
        readonly IList<Dimension> interactivityDimensions;
        readonly GridInteractivityBehavior interactivityBehavior;

        /// <summary>
        /// Number of drill steps taken. PerformDrillDown raises it only while it is below
        /// interactivityDimensions.Count - 1, and DrillUp lowers it only when the drill path is
        /// non-empty. It selects the dimension read by GetValues and GetDrillDownValueFormat.
        /// </summary>
        int drillDownLevel;

        public IList SelectedItems {
            get { return interactivityBehavior.SelectedItems; }
        }
        public object CurrentItem {
            get { return interactivityBehavior.CurrentItem; }
            set { interactivityBehavior.CurrentItem = value; }
        }
        public override DashboardItemState ItemState {
            get { return itemState; }
        }
        public override bool IsMultiSelectButtonVisible {
            get { return IsMultipleMasterFilterMode; }
        }
        public override bool IsClearMasterFilterButtonVisible {
            get { return IsMultipleMasterFilterMode; }
        }
        public override bool IsDrillUpButtonVisible {
            get { return isDrillDownEnabled; }
        }
        public override bool IsMultiSelectButtonEnabled {
            get { return IsMultipleMasterFilterMode; }
        }
        public override bool IsClearMasterFilterButtonEnabled {
            // Enabled only in Multiple mode, and only once at least one filter entry is stored.
            get { return IsMultipleMasterFilterMode && ItemState.MasterFilterValues.Count > 0; }
        }
        public override bool IsDrillUpButtonEnabled {
            get { return ItemState.DrillDownValues.Count > 0; }
        }
        public override bool IsInteractivityEnabled {
            // True when another drill step is possible, or when the master filter mode is anything
            // other than Disabled.
            get { return CanPerformDrillDown || !IsMasterFilterDisabled; }
        }
        public override bool CanPerformDrillDown {
            // Example: with three selection dimensions, drilling is possible at levels 0 and 1 and
            // stops at level 2, the last dimension.
            get { return isDrillDownEnabled && drillDownLevel < interactivityDimensions.Count - 1; }
        }
        public override bool CanSetMasterFilter {
            get { return !IsMasterFilterDisabled; }
        }
        bool IsMultipleMasterFilterMode {
            get { return masterFilterMode == DashboardItemMasterFilterMode.Multiple; }
        }
        bool IsMasterFilterDisabled {
            get { return masterFilterMode == DashboardItemMasterFilterMode.Disabled; }
        }

        /// <summary>
        /// Single and Multiple modes get dedicated behaviors; every other mode, Disabled included,
        /// gets GridNonInteractivityBehavior. Each behavior receives this controller, which is
        /// available to it as an IGridInteractivityController.
        /// </summary>
        public GridInteractivityController(string[] targetAxis, IGridInteractivityClient selectionClient, DataDashboardItem gridDashboardItem)
            : base(targetAxis, gridDashboardItem) {
            this.selectionClient = selectionClient;
            this.itemState = new DashboardItemState(gridDashboardItem.ComponentName);
            this.masterFilterMode = gridDashboardItem.MasterFilterMode;
            switch (masterFilterMode) {
                case DashboardItemMasterFilterMode.Single:
                    this.interactivityBehavior = new GridSingleFilterInteractivityBehavior(this);
                    break;
                case DashboardItemMasterFilterMode.Multiple:
                    this.interactivityBehavior = new GridMultipleFilterInteractivityBehavior(this);
                    break;
                default:
                    this.interactivityBehavior = new GridNonInteractivityBehavior(this);
                    break;
            }
            this.isDrillDownEnabled = gridDashboardItem.IsDrillDownEnabled;
            this.interactivityDimensions = gridDashboardItem.SelectionDimensionList;
        }
        public void ProcessMouseDoubleClick(int rowHandle) {
            PerformDrillDown(rowHandle);
        }
        public void ProcessMouseClick(int rowHandle) {
            // With filtering enabled, a single click does nothing here and only a double click
            // drills.
            if (IsMasterFilterDisabled)
                PerformDrillDown(rowHandle);
        }
        void PerformDrillDown(int rowHandle) {
            if (CanPerformDrillDown) {
                // Order matters. The filter is cleared first, and the row's value is read while
                // drillDownLevel still names the dimension being left. Only then does the level
                // advance, so GetDrillDownValueFormat reports the new level.
                ClearMasterFilterValues();
                ItemState.DrillDownValues.AddRange(GetValues(rowHandle));
                drillDownLevel++;
                SetDrillDownState(new DrillDownPerformedEventArgs(ItemState.DrillDownValues, false));
                interactivityBehavior.BeforeDrillDown();
                // The second argument is false when master filtering is Disabled; the first and
                // third are always true here.
                selectionClient.RaiseInteractivityPerformed(true, !IsMasterFilterDisabled, true);
            }
        }
        public override void OnDataLoaded(MultiDimensionalData mDData) {
            base.OnDataLoaded(mDData);
            interactivityBehavior.OnDataLoaded();
        }
        public override void ClearMasterFilter() {
            base.ClearMasterFilter();
            interactivityBehavior.ClearMasterFilter();
            RaiseMasterFilterCleared();
        }
        /// <summary>
        /// Reverses the last drill step. The value that was drilled into becomes the only master
        /// filter entry unless filtering is Disabled. Example: path [A, B] becomes [A], with filter
        /// [[B]]. With an empty path only base.DrillUp runs.
        /// </summary>
        public override void DrillUp() {
            base.DrillUp();
            int count = ItemState.DrillDownValues.Count;
            if (count > 0) {
                ClearMasterFilterValues();
                int index = count - 1;
                if (masterFilterMode != DashboardItemMasterFilterMode.Disabled)
                    ItemState.MasterFilterValues.Add(new object[] { ItemState.DrillDownValues[index] });
                ItemState.DrillDownValues.RemoveAt(index);
                drillDownLevel--;
                SetDrillDownState(new DrillDownPerformedEventArgs(ItemState.DrillDownValues, true));
                selectionClient.RaiseInteractivityPerformed(true, !IsMasterFilterDisabled, true);
            }
        }
        public override void DrillDown(AxisPointTuple tuple) {
            base.DrillDown(tuple);
            PerformDrillDown(GetValueIndex(tuple));
        }
        public void BeginUpdate() {
            interactivityBehavior.BeginUpdate();
        }
        public void EndUpdate() {
            interactivityBehavior.EndUpdate();
        }
        public override IList<DimensionFilterValues> GetMasterFilterValues() {
            // The item state builds the filter from the dimensions, the drill-down flag and the
            // current level.
            return ItemState.GetMasterFilterValues(interactivityDimensions, isDrillDownEnabled, drillDownLevel);
        }
        /// <summary>
        /// Each stored filter entry is prefixed with the current drill path, forming the full key
        /// that the selection client maps back to a tuple. Example: path [A] and entry [B] give
        /// GetTuple([A, B]). With no entries the result is an empty list.
        /// </summary>
        public override List<AxisPointTuple> GetCurrentMasterFilterValues() {
            return ItemState.MasterFilterValues.Count > 0 ?
                ItemState.MasterFilterValues.Select((values) => {
                    object[] allValues = new object[ItemState.DrillDownValues.Count + values.Length];
                    for (int i = 0; i < ItemState.DrillDownValues.Count; i++) {
                        allValues[i] = ItemState.DrillDownValues[i];
                    }
                    for (int i = 0; i < values.Length; i++) {
                        allValues[i + ItemState.DrillDownValues.Count] = values[i];
                    }
                    return selectionClient.GetTuple(allValues);
                }).ToList() :
                new List<AxisPointTuple>();
        }
        public override void Assign(InteractivityControllerBase controller) {
            base.Assign(controller);
            itemState.Assign(controller.ItemState);
            // The item state is copied before this cast, and any controller that is not a
            // GridInteractivityController makes the cast throw.
            GridInteractivityController gridController = (GridInteractivityController)controller;
            interactivityBehavior.Assign(gridController.interactivityBehavior);
            drillDownLevel = gridController.drillDownLevel;
        }
        public void UpdateSelection(List<AxisPointTuple> tuples) {
            // Each tuple is reduced to a row index through the unique value of its first axis
            // point before it reaches the behavior.
            interactivityBehavior.UpdateSelection(tuples.Select(t => GetValueIndex(t)).ToList());
        }
        protected override ValueFormatViewModel GetDrillDownValueFormat() {
            // Uses the dimension at the current drill level, so this level must stay within
            // interactivityDimensions.
            if (isDrillDownEnabled)
                return interactivityDimensions[drillDownLevel].CreateValueFormatViewModel();
            return base.GetDrillDownValueFormat();
        }
        void ClearMasterFilterValues() {
            itemState.MasterFilterValues.Clear();
        }
        object[] GetValues(int rowHandle) {
            // With drill-down, returns the single unique value of the current level's dimension in
            // that row. Otherwise it returns every unique value along the RootPath of the last
            // dimension's axis point.
            if (isDrillDownEnabled) {
                AxisPoint ap = (AxisPoint)selectionClient.GetDataRowValue(rowHandle, interactivityDimensions[drillDownLevel].UniqueId);
                return new object[] { ap.UniqueValue };
            }
            AxisPoint apLast = (AxisPoint)selectionClient.GetDataRowValue(rowHandle, interactivityDimensions.Last().UniqueId);
            return apLast.RootPath.Select(ap => ap.UniqueValue).ToArray();
        }
        int GetValueIndex(object[] value) {
            return selectionClient.GetValueIndex(value);
        }
        int GetValueIndex(AxisPointTuple tuple) {
            // Only the first axis point counts, so a tuple spanning several axes is matched by its
            // first axis alone.
            return GetValueIndex(new object[] { tuple.AxisPoints[0].UniqueValue });
        }
        /// <summary>
        /// These explicit interface implementations expose the private helpers to callers that hold
        /// the controller as an IGridInteractivityController.
        /// </summary>
        object[] IGridInteractivityController.GetValues(int rowHandle) {
            return GetValues(rowHandle);
        }
        int IGridInteractivityController.GetValueIndex(object[] value) {
            return GetValueIndex(value);
        }
        void IGridInteractivityController.RaiseMasterFilterSet() {
            // The controller's MasterFilterSet notification comes first, then the client is
            // notified with the first and third arguments false and the second true.
            RaiseMasterFilterSet();
            selectionClient.RaiseInteractivityPerformed(false, true, false);
        }
    }
}
