/*
 * Base class for item interactivity. It keeps master filter and drill path twice: as
 * AxisPointTuple lists, and as raw unique values in a DashboardItemState. Derived classes
 * implement ProcessMouseClick and ProcessMouseDoubleClick using the protected single and multiple
 * filter helpers or DrillDown. A change updates both records, pushes the filter tuples back to the
 * IInteractivityClient and raises DrillDownPerformed or MasterFilterSet where it applies.
 * Completed changes are announced through the client's RaiseInteractivityPerformed, while
 * multi-select mode holds the filter back until it is switched off. drillDownLevel counts drill
 * steps and chooses the current drill dimension.
 */
namespace DevExpress.DashboardWpf.Internal {
    using DevExpress.Xpf.Utils;
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.ViewModel;
    using DevExpress.DashboardCommon.Native;
    using DevExpress.DashboardCommon.Printing;
    using DevExpress.DashboardCommon.ViewerData;
    using DashboardRestfulService = DevExpress.DashboardCommon.Native.DashboardRestfulService;

    public abstract class InteractivityBehavior {
        /// <summary>
        /// Stays null when no element container was passed, so SelectElement needs a container to
        /// have been given.
        /// </summary>
        readonly IList<string> elementNames;
        readonly IInteractivityClient interactivityClient;
        readonly DashboardItemState itemState;
        readonly IList<Dimension> interactivityDimensions;
        readonly string[] interactivityAxis;

        /// <summary>
        /// Flipped by MultiSelect. While set, filter clicks accumulate without Ctrl or Shift, and
        /// SetMultipleMasterFilter does not apply them.
        /// </summary>
        bool allowMultiSelect;
        /// <summary>
        /// Number of drill steps. It grows and shrinks with drillDownValues, so it equals that
        /// list's count after DrillDown and DrillUp, and it indexes interactivityDimensions.
        /// </summary>
        int drillDownLevel;
        int selectedElementIndex;

        public virtual bool IsMultiSelectButtonVisible {
            get { return false; }
        }
        public virtual bool IsClearMasterFilterButtonVisible {
            get { return false; }
        }
        public virtual bool IsDrillUpButtonVisible {
            get { return false; }
        }
        public bool IsSelectElementButtonVisible { get; private set; }
        public virtual bool IsMultiSelectButtonEnabled {
            get { return false; }
        }
        public virtual bool IsClearMasterFilterButtonEnabled {
            // Checks the tuple list rather than the item state; the two are kept in step by the
            // private helpers.
            get { return masterFilterValues.Count > 0; }
        }
        public virtual bool IsDrillUpButtonEnabled {
            get { return drillDownValues.Count > 0; }
        }
        public virtual bool IsInteractivityEnabled {
            get { return true; }
        }
        public List<AxisPointTuple> MasterFilterValues {
            get { return masterFilterValues; }
        }
        public virtual bool IsSetMasterFilterEnabled {
            get {
                return false;
            }
        }
        public DashboardItemState ItemState {
            get { return itemState; }
        }
        protected virtual bool IsDrillDownEnabled {
            get { return false; }
        }
        protected virtual bool IsDrillDownMasterFilterAffectsItems {
            get { return false; }
        }
        /// <summary>
        /// Valid only while drillDownLevel is below interactivityDimensions.Count.
        /// </summary>
        protected Dimension CurrentDrillDownDimension {
            get { return interactivityDimensions[drillDownLevel]; }
        }

        public event EventHandler<DrillDownPerformedEventArgs> DrillDownPerformed;
        public event EventHandler MasterFilterSet;

        /// <summary>
        /// The tuple forms of the filter and the drill path. itemState holds their raw values, and
        /// the code updates both sides together.
        /// </summary>
        readonly List<AxisPointTuple> masterFilterValues = new List<AxisPointTuple>();
        readonly List<AxisPointTuple> drillDownValues = new List<AxisPointTuple>();

        protected InteractivityBehavior(IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer) {
            this.interactivityClient = interactivityClient;
            this.itemState = new DashboardItemState(itemName);
            this.interactivityDimensions = interactivityDimensions;
            this.interactivityAxis = targetAxis;

            // Without a container the element names stay null, the selected index stays 0, and the
            // select-element button stays hidden.
            if (elementContainer != null) {
                this.elementNames = elementContainer.ElementNames;
                this.selectedElementIndex = elementContainer.SelectedElementIndex;
                this.IsSelectElementButtonVisible = elementContainer.ElementSelectionEnabled;
            }
        }

        public virtual void OnDataLoaded(MultiDimensionalData mDData) {
            // Re-applies an existing filter to the client after a data load; with no filter
            // nothing happens.
            if (masterFilterValues.Count > 0)
                SetClientSelection();
        }
        public void ClearMasterFilter() {
            ClearMasterFilterValues();
            SetClientSelection();
            RaiseInteractivityPerformed(false, true, true);
        }
        /// <summary>
        /// Removes the last drill step from both the tuple list and the item state, drops the
        /// filter and raises DrillDownPerformed. Example: level 2 with path [A, B] becomes level 1
        /// with [A]. At level 0 only the notification is raised.
        /// </summary>
        public void DrillUp() {
            if (drillDownLevel > 0) {
                int index = drillDownLevel - 1;
                drillDownValues.RemoveAt(index);
                ItemState.DrillDownValues.RemoveAt(index);
                ClearMasterFilterValues();
                drillDownLevel = index;
                if(DrillDownPerformed != null)
                    DrillDownPerformed(this, new DrillDownPerformedEventArgs(ItemState.DrillDownValues, true));
            }
            RaiseInteractivityPerformed(true, true, true);
        }
        public virtual void SetMasterFilter(IList<AxisPointTuple> axisPointTuples) { }
        public void MultiSelect() {
            // Turning the mode off applies whatever was accumulated and raises MasterFilterSet
            // with a forced update.
            allowMultiSelect = !allowMultiSelect;
            if (!allowMultiSelect)
                PerformMasterFilter(true);
        }
        public void SelectElement(string elementName) {
            // An unknown name gives -1 from IndexOf, and that value is stored unchanged.
            itemState.SelectedLayerIndex = elementNames.IndexOf(elementName);
            SetChangeReason(true, false, true);
        }

        public IList<DimensionFilterValues> GetMasterFilterValues() {
            return ItemState.GetMasterFilterValues(interactivityDimensions, IsDrillDownEnabled, drillDownLevel);
        }
        /// <summary>
        /// Copies the item state, the level, the index and both tuple lists. allowMultiSelect and
        /// the event subscribers of this instance are kept.
        /// </summary>
        public void Assign(InteractivityBehavior interactivityBehavior) {
            itemState.Assign(interactivityBehavior.ItemState);
            this.selectedElementIndex = interactivityBehavior.selectedElementIndex;
            this.drillDownLevel = interactivityBehavior.drillDownLevel;
            this.drillDownValues.Clear();
            this.drillDownValues.AddRange(interactivityBehavior.drillDownValues);
            this.masterFilterValues.Clear();
            this.masterFilterValues.AddRange(interactivityBehavior.masterFilterValues);
        }
        public ValueFormatViewModel GetDrillDownValueFormat() {
            if (IsDrillDownEnabled)
                return ((DataItem)CurrentDrillDownDimension).CreateValueFormatViewModel();
            return new ValueFormatViewModel();
        }
        /// <summary>
        /// An existing filter is only re-applied. Otherwise, with drill-down, the first axis point
        /// of the current drill dimension is used. Without drill-down, each target axis contributes
        /// the first point of the last dimension in its list that is an interactivity dimension. An
        /// axis with no such dimension, or a dimension with no points, makes Last or First throw.
        /// </summary>
        protected void SetDefaultSingleMasterFilter(MultiDimensionalData mDData) {
            if (masterFilterValues.Count > 0)
                SetClientSelection();
            else {
                if (interactivityDimensions.Count > 0 && interactivityAxis.Length > 0) {
                    List<AxisPoint> apList = new List<AxisPoint>();
                    if (IsDrillDownEnabled) {
                        string dataMember = CurrentDrillDownDimension.UniqueId;
                        apList.Add(mDData.GetAxisPointsByDimensionId(dataMember).First());
                    } else {
                        List<string> interactivityDataMembers = interactivityDimensions.Select(d => d.UniqueId).ToList();
                        foreach (string targetAxis in interactivityAxis) {
                            DimensionDescriptorCollection ddCollection = mDData.GetDimensions(targetAxis);
                            string dataMember = ddCollection.Last(d => interactivityDataMembers.Contains(d.ID)).ID;
                            apList.Add(mDData.GetAxisPointsByDimensionId(dataMember).First());
                        }
                    }
                    // Goes through the single-selection path, so it neither raises MasterFilterSet
                    // nor notifies the client of an interactivity change.
                    SetMasterFilterValue(mDData.CreateTuple(apList), false);
                }
            }
        }
        /// <summary>
        /// Re-selecting a tuple that is already in the filter changes nothing, yet MasterFilterSet
        /// and the notification are still raised.
        /// </summary>
        protected void SetSingleMasterFilter(AxisPointTuple axisPointTuple) {
            SetMasterFilterValue(axisPointTuple, false);
            PerformMasterFilter(false);
        }
        protected void SetMultipleMasterFilter(IList<AxisPointTuple> axisPointTuples) {
            // Ctrl, Shift or multi-select mode extends the current selection; a plain click starts
            // it over.
            bool isMultipleNavigationKeyPressed = allowMultiSelect || KeyboardHelper.IsControlPressed || KeyboardHelper.IsShiftPressed;
            if (!isMultipleNavigationKeyPressed)
                masterFilterValues.Clear();
            // Each tuple is toggled, so clicking a selected tuple again removes it.
            foreach (AxisPointTuple atpValue in axisPointTuples)
                SetMasterFilterValue(atpValue, true);
            if (!allowMultiSelect)
                PerformMasterFilter(true);
        }
        /// <summary>
        /// Linear search using Equals; returns the index of the first match, or -1 when absent.
        /// </summary>
        static int Contains(IList<AxisPointTuple> tupleList, AxisPointTuple tuple) {
            for (int i = 0; i < tupleList.Count; i++) {
                if (tupleList[i].Equals(tuple))
                    return i;
            }
            return -1;
        }
        protected internal bool CanDrillDown() 
        { 
            // Example: with three dimensions, drilling is allowed at levels 0 and 1 and refused at
            // level 2.
            return drillDownLevel < interactivityDimensions.Count - 1;
        }
        public void DrillDown(AxisPointTuple axisPointTuple) {
            if(CanDrillDown()) {
                // A tuple already in the drill path is ignored. Only its first axis point's value
                // enters the item state, one value per step.
                int itemIndex = Contains(drillDownValues, axisPointTuple);
                if(itemIndex == -1) {
                    ClearMasterFilterValues();
                    drillDownValues.Add(axisPointTuple);
                    drillDownLevel++;
                    ItemState.DrillDownValues.Add(axisPointTuple.AxisPoints[0].UniqueValue);
                    if (DrillDownPerformed != null)
                        DrillDownPerformed(this, new DrillDownPerformedEventArgs(ItemState.DrillDownValues, false));
                    // The second argument comes from IsDrillDownMasterFilterAffectsItems, which is
                    // false unless a derived class overrides it.
                    RaiseInteractivityPerformed(true, IsDrillDownMasterFilterAffectsItems, true);
                }
            }
        }
        public abstract void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples);
        public abstract void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple);
        /// <summary>
        /// In multi mode a tuple is toggled in or out, then state and client are refreshed. In
        /// single mode a new tuple replaces the whole list. A tuple already in the list changes
        /// nothing and skips the refresh.
        /// </summary>
        void SetMasterFilterValue(AxisPointTuple axisPointTuple, bool isMultiSelect) {
            int index = Contains(masterFilterValues, axisPointTuple);
            if(isMultiSelect) {
                if(index == -1)
                    masterFilterValues.Add(axisPointTuple);
                else
                    masterFilterValues.RemoveAt(index);
                UpdateMasterFilterState();
                SetClientSelection();
            } else {
                if(index == -1) {
                    masterFilterValues.Clear();
                    masterFilterValues.Add(axisPointTuple);
                    UpdateMasterFilterState();
                    SetClientSelection();
                }
            }
        }
        void SetClientSelection() {
            interactivityClient.SetSelection(masterFilterValues);
        }
        /// <summary>
        /// Rebuilds the raw filter values from the tuple list. With drill-down, each tuple
        /// contributes its first axis point's value. Otherwise, the root-path values of all target
        /// axes are joined in axis order.
        /// </summary>
        void UpdateMasterFilterState() {
            itemState.MasterFilterValues.Clear();
            foreach (AxisPointTuple tuple in masterFilterValues) {
                if (IsDrillDownEnabled) {
                    itemState.MasterFilterValues.Add(new object[] { tuple.AxisPoints[0].UniqueValue });
                } else {
                    List<object> values = new List<object>();
                    foreach (string targetAxis in interactivityAxis) {
                        foreach (AxisPoint ap in tuple.GetAxisPoint(targetAxis).RootPath) {
                            values.Add(ap.UniqueValue);
                        }
                    }
                    // With cluster content present, the first two values are cast to double and
                    // compared as latitude and longitude, so they must be boxed doubles. A
                    // matching cluster adds one row per point instead of the coordinates.
                    if (interactivityClient.ClustersContent != null) {
                        DashboardRestfulService.ClusterDto cluster = interactivityClient.ClustersContent.FirstOrDefault(content => content.Cluster.Latitude == (double)values[0] && content.Cluster.Longitude == (double)values[1]);
                        if (cluster != null)
                            itemState.MasterFilterValues.AddRange(
                                cluster.Points.AsSelectionRows().Select(row => row.AsEnumerable().ToArray())
                            );
                        else
                            itemState.MasterFilterValues.Add(values.ToArray());
                    } else {
                        itemState.MasterFilterValues.Add(values.ToArray());
                    }
                }
            }
        }
        /// <summary>
        /// Clears both sides together so the tuple list and item state never disagree.
        /// </summary>
        void ClearMasterFilterValues() {
            masterFilterValues.Clear();
            itemState.MasterFilterValues.Clear();
        }
        void PerformMasterFilter(bool forceUpdate) {
            // MasterFilterSet is raised before the client notification.
            if (MasterFilterSet != null)
                MasterFilterSet(this, new EventArgs());
            SetChangeReason(false, true, forceUpdate);
        }
        void SetChangeReason(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
            RaiseInteractivityPerformed(selectMasterFilterItem, selectAffectedItems, forceUpdate);
        }
        void RaiseInteractivityPerformed(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
            interactivityClient.RaiseInteractivityPerformed(selectMasterFilterItem, selectAffectedItems, forceUpdate);
        }
    }
}
