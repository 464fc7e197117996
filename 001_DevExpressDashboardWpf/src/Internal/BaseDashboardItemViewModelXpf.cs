/*
 * Holds the WPF view model for one dashboard item. It gives the caption bar its button visibility
 * and enabled state, and handles drill-down, master-filter, export and data loading for that item.
 * Interactivity goes through an InteractivityControllerBase that Initialize creates only for
 * DataDashboardItem instances; without a controller, every interactivity query returns false or
 * null and every action does nothing. Loading runs LoadData → LoadDataCore → OnLoadData →
 * dispatcher → OnLoadDataInternal → CompleteLoadData. Selection requests made during loading are
 * held back until CompleteLoadData. Raw row values from the view are split across TargetAxis and
 * turned into AxisPointTuples using the loaded MultiDimensionalData, so Initialize and a data load
 * must come before those calls.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWpf;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Xpf.Docking.Platform;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.Xpf.Dashboard.Localization;
using DevExpress.Xpf.Dashboard.Themes;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.TreeList;
using DevExpress.Xpf.Utils;
using DevExpress.Utils;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.DataProcessing;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;

namespace DevExpress.DashboardWpf.Internal {
    /// <summary>
    /// The explicit interface members near the end of the class only forward to protected virtual
    /// members, so subclasses change behaviour by overriding those members, not the interface
    /// methods.
    /// </summary>
    public abstract class BaseDashboardItemViewModelXpf : BaseViewModelXpf, IDashboardItemViewModelXpf, IInteractivityClient, IDashboardInteractivityItem, IDashboardControlResourceSearcher, ILayoutItemViewModel {
        /// <summary>
        /// These names are used in DependsOnProperties so that maximize and minimize visibility is
        /// re-evaluated whenever either source property changes.
        /// </summary>
        const string IsFullscreenModePropertyName = "IsFullscreenMode";
        const string AllowMaximizeDashboardItemsPropertyName = "AllowMaximizeDashboardItems";
        public const string ItemViewModelPropertyName = "ItemViewModel";

        /// <summary>
        /// Identifies the item in every outgoing event, in the XpfItemState it builds and in
        /// single-item export.
        /// </summary>
        readonly string itemName;
        DashboardItemDataInfo itemData;
        InteractivityControllerBase interactivityController;
        DashboardItemMasterFilterMode masterFilterMode;
        string parentGroupName;
        /// <summary>
        /// Set by RaiseChanged and read by GetXpfState, which uses Select when it is null.
        /// CompleteLoadData resets it to null, so each update type applies to one load only.
        /// </summary>
        XpfItemDataUpdateType? updateType;

        protected BaseDashboardItemViewModelXpf(Object parent, string itemName) {
            this.SetParentViewModel(parent);
            this.itemName = itemName;
            // The condition is IsLoading. SetSelection requests from the controller go through
            // PerformPostpone, and CompleteLoadData calls PerformForce once loading ends.
            SetSelectionAction = new PostponedAction(() => IsLoading);
            // Both sizes start as one star and both flags start false. This keeps the defaults
            // apart from sizes that OnItemWidthChanged or OnItemHeightChanged later mark as set.
            ItemWidth = CreateDefaultWidth();
            ItemHeight = CreateDefaultHeight();
            IsItemWidthSet = false;
            IsItemHeightSet = false;
        }

        protected virtual GridLength CreateDefaultWidth() {
            return new GridLength(1, GridUnitType.Star);
        }
        protected virtual GridLength CreateDefaultHeight() {
            return new GridLength(1, GridUnitType.Star);
        }

        public abstract DashboardItemType ItemType { get; }

    	/// <summary>
    	/// Each concrete item type supplies its own layout item.
    	/// </summary>
    	public abstract DashboardLayoutItem CreateLayoutItem();

        public bool IsMultiSelectButtonVisible { 
            get { return false; } 
        }
        /// <summary>
        /// This and the similar members below return false when no controller exists, which is the
        /// case for items that are not DataDashboardItem.
        /// </summary>
        public bool IsClearMasterFilterButtonVisible { 
            get { return InteractivityController != null ? InteractivityController.IsClearMasterFilterButtonVisible : false; }
        }
        public virtual bool IsDrillUpButtonVisible {
            get { return InteractivityController != null ? InteractivityController.IsDrillUpButtonVisible : false; }
        }
        public bool IsSelectElementButtonVisible {
            get { return InteractivityController != null ? InteractivityController.IsSelectElementButtonVisible : false; }
        }
        public virtual bool IsInitialExtentButtonVisible {
            get { return false; }
        }
        /// <summary>
        /// Excel export is offered whenever item printing is allowed; subclasses may override this.
        /// </summary>
        public virtual bool IsExportToExcelButtonVisible { 
            get { return AllowPrintDashboardItems; }
        }
        public bool IsDateTimePeriodVisible {
            // Visible only when a subclass returns a non-empty array of period names; the base
            // returns null.
            get { return DateTimePeriodNames != null && DateTimePeriodNames.Length > 0; }
        }
        public virtual bool ShowBorder {
            get { return true; }
        }

        public virtual bool AllowPrintDashboardItems { get; set; }
        public virtual bool AllowMaximizeDashboardItems { get; set; }
        public virtual bool IsLoading { get; set; }
        public virtual bool IsLoaded { get; set; }
        public virtual bool IsFullscreenMode { get; set; }
        public bool IsItemWidthSet { get; set; }
        public bool IsItemHeightSet { get; set; }
        public virtual GridLength ItemWidth { get; set; }
        public virtual GridLength ItemHeight { get; set; }
        public string DashboardItemName { get { return itemName; } }
        [DependsOnProperties(ItemViewModelPropertyName)]
        public virtual bool ShowCaption { get { return ItemViewModel.ShowCaption; } }
        public string Caption { get; private set; }
        public override string ExportTitle { get { return ItemViewModel.Caption; } }

        public DashboardItemState ItemState { get { return InteractivityController != null ? InteractivityController.ItemState : null; } }
        public virtual DashboardItemViewModel ItemViewModel { get; set; }

        /// <summary>
        /// Reads itemData directly, so it is usable only after LoadData or SetItemData has stored
        /// data.
        /// </summary>
        public MultiDimensionalData MultiDimensionalData { get { return itemData.MDData; } }
        public bool IsInteractivityEnabled { get { return InteractivityController != null ? InteractivityController.IsInteractivityEnabled : false; } }
        /// <summary>
        /// In Single master-filter mode the item always counts as having a selection. Otherwise it
        /// needs at least one master-filter value or a non-empty range filter. With no state it
        /// returns false.
        /// </summary>
        public bool HasSelection {
            get {
                if(MasterFilterMode == DashboardItemMasterFilterMode.Single)
                    return true;
                var itemState = ItemState;
                return itemState != null ? itemState.MasterFilterValues.Count > 0 || !(itemState.RangeFilterState.IsEmpty) : false;
            }
        }
        public DashboardViewModelXpf DashboardViewModel { get { return this.GetParentViewModel<DashboardViewModelXpf>(); } }

        public virtual string[] DateTimePeriodNames { get { return null; } }
        public virtual object DateTimePeriodSelectedItem { get; set; }

        [DependsOnProperties(IsFullscreenModePropertyName, AllowMaximizeDashboardItemsPropertyName)]
        public virtual bool IsMaximizeButtonVisible { get { return AllowMaximizeDashboardItems && !IsFullscreenMode; } }
        [DependsOnProperties(IsFullscreenModePropertyName, AllowMaximizeDashboardItemsPropertyName)]
        public virtual bool IsMinimizeButtonVisible { get { return AllowMaximizeDashboardItems && IsFullscreenMode && DashboardViewModel.DashboardControl.MaximizedDashboardItemName != parentGroupName; } }

        /// <summary>
        /// The axes used to split flat row values into axis points, in this order. GetDataSet
        /// builds a dataset only when there is exactly one axis.
        /// </summary>
        protected virtual string[] TargetAxis { get { return new string[] { "Default" }; } }
        protected DashboardItemMasterFilterMode MasterFilterMode { get { return masterFilterMode; } }
        protected PostponedAction SetSelectionAction { get; set; }
        protected InteractivityControllerBase InteractivityController { get { return interactivityController; } }

        DashboardItemDataInfo IDashboardInteractivityItem.ItemData { get { return ItemData; } }

        protected DashboardItemDataInfo ItemData { get { return itemData; } private set { itemData = value; } }

        DashboardItemDataInfo IDashboardInteractivityItem.CompleteItemData { get { return CompleteItemData; } }

        /// <summary>
        /// Defaults to ItemData; subclasses can return a separate full data set.
        /// </summary>
        protected virtual DashboardItemDataInfo CompleteItemData { get { return ItemData; } }

        bool IDashboardInteractivityItem.IsCompleteDataNeeded { get { return IsCompleteDataNeeded; } }

        protected virtual bool IsCompleteDataNeeded { get { return true; } }

        public event EventHandler<ViewModelChangeEventArgs> Changed;
        public event EventHandler OnLoaded;
        public event DrillActionEventHandler DrillDownPerformed;
        public event DrillActionEventHandler DrillUpPerformed;
        public event MasterFilterClearedEventHandler MasterFilterCleared;
        public event MasterFilterSetEventHandler MasterFilterSet;

        public bool CanClearMasterFilter() {
            return InteractivityController != null ? InteractivityController.IsClearMasterFilterButtonEnabled : false;
        }
        public bool CanDrillUp() {
            return InteractivityController != null ? InteractivityController.IsDrillUpButtonEnabled : false;
        }
        public bool AllowDrillDown() {
            return InteractivityController != null ? InteractivityController.CanPerformDrillDown : false;
        }
        public virtual bool AllowSetMasterFilter() {
            return InteractivityController != null ? InteractivityController.CanSetMasterFilter : false;
        }
        public virtual bool AllowSetMultiValueMasterFilter() {
            return InteractivityController != null ? InteractivityController.IsMultiSelectButtonVisible : false;
        }
        public bool CanMultiSelect(object arg) {
            return InteractivityController != null ? InteractivityController.IsMultiSelectButtonEnabled : false;
        }
        public virtual bool CanInitialExtent() {
            return true;
        }
        public virtual bool CanMaximizeItem() {
            return !IsFullscreenMode;
        }
        public virtual bool CanMinimizeItem() {
            return IsFullscreenMode;
        }
        public virtual bool CanExportToExcel() {
            return true;
        }

        /// <summary>
        /// Runs the subclass hook before the controller clears its filter, so the hook still sees
        /// the old filter.
        /// </summary>
        public void ClearMasterFilter() {
            OnClearMasterFilter();
            ClearMasterFilterValues();
        }
        public virtual void InitialExtent() {
        }
        public virtual void MaximizeItem() {
            DashboardViewModel.DashboardControl.SetFullscreenItem(DashboardItemName);
        }
        public virtual void MinimizeItem() {
            DashboardViewModel.DashboardControl.SetFullscreenItem(null);
        }

        public void DrillUp() {
            if(InteractivityController != null)
                InteractivityController.DrillUp();
        }

        public void DrillDown(IEnumerable<object> row) {
            if(InteractivityController != null)
                InteractivityController.DrillDown(GetTuple(row));
        }
        public void SetMasterFilter(IEnumerable<IEnumerable<object>> rows) {
            if(InteractivityController != null)
                InteractivityController.SetMasterFilter(GetTuples(rows));
        }
        /// <summary>
        /// When more than one row is passed, the existing filter is cleared first. For example, two
        /// rows lead to ClearMasterFilter and then SetMasterFilter with two tuples, while one row
        /// is applied directly.
        /// </summary>
        public virtual void SetUserMasterFilter(IEnumerable<IEnumerable<object>> rows) {
            if (rows.Count() > 1)
                ClearMasterFilter();
            SetMasterFilter(rows);
        }
        public List<AxisPointTuple> GetCurrentMasterFilterValues() {
            return InteractivityController != null ? InteractivityController.GetCurrentMasterFilterValues() : null;
        }
        /// <summary>
        /// Runs the subclass hook before the controller switches multi-select mode.
        /// </summary>
        public void MultiSelect(object arg) {
            OnMultiSelect();
            if (InteractivityController != null)
                    InteractivityController.MultiSelect();
        }

        public void SelectElement(object arg) {
            if(InteractivityController != null)
                InteractivityController.SelectElement((string)arg);
        }
        public void SelectDateTimePeriod(object arg) {
            SelectDateTimePeriodInternal((string)arg);
        }
        public void ExportToPdf() {
            // Each export command points the shared export view model at this item, sets the
            // format and opens the options UI.
            DashboardViewModel.ExportViewModel.ElementModel = this;
            DashboardViewModel.ExportViewModel.ExportFormat = DashboardExportFormat.PDF;
            DashboardViewModel.ExportViewModel.ShowOptions();
        }
        public void ExportToImage() {
            DashboardViewModel.ExportViewModel.ElementModel = this;
            DashboardViewModel.ExportViewModel.ExportFormat = DashboardExportFormat.Image;
            DashboardViewModel.ExportViewModel.ShowOptions();
        }
        public void ExportToExcel() {
            DashboardViewModel.ExportViewModel.ElementModel = this;
            DashboardViewModel.ExportViewModel.ExportFormat = DashboardExportFormat.Excel;
            DashboardViewModel.ExportViewModel.ShowOptions();
        }

        /// <summary>
        /// Exports only this item, at its current on-screen size truncated to whole pixels. When no
        /// ILayoutItemSizeService is found, nothing is exported.
        /// </summary>
        public override void ExportTo(DashboardExportFormat dashboardExportFormat, string fileName, IDashboardExportOptions options, string caption) {
            ILayoutItemSizeService service = this.GetService<ILayoutItemSizeService>();
            if(service != null)
                DashboardViewModel.PerformExport(fileName, DashboardItemName, dashboardExportFormat, DashboardExportMode.SingleItem, options, (int)service.ActualWidth, (int)service.ActualHeight);
        }

        public void UpdateCaption() {
            // The caption is the view-model caption followed by the controller's drill-down text,
            // when a controller exists.
            Caption = GetItemCaption(ItemViewModel.Caption);
            RaisePropertyChanged("Caption");
        }
        /// <summary>
        /// Refreshes the group name, view model and caption. Master-filter mode changes only for
        /// DataDashboardItem; other items keep their previous value.
        /// </summary>
        public virtual void Update(XpfItemModel itemModel) {
            var item = itemModel.DashboardItem;
            parentGroupName = item.GroupName;
            ItemViewModel = item.CreateViewModel();
            UpdateCaption();
            var dataItem = item as DataDashboardItem;
            if(dataItem != null)
                masterFilterMode = dataItem.MasterFilterMode;
        }

        /// <summary>
        /// Creates the controller and subscribes to its events before Update runs, so the first
        /// caption already includes the controller's drill-down text.
        /// </summary>
        public void Initialize(XpfItemModel itemModel) {
            var item = itemModel.DashboardItem as DataDashboardItem;
            if(item != null) {
                interactivityController = CreateInteractivityController(item);
                interactivityController.DrillDownPerformed += (s, e) => {
                    // The drill depth passed on is the number of drill values; those values are
                    // also turned into a dataset named after the axis dimensions.
                    DrillActionEventArgs args = new DrillActionEventArgs(DashboardItemName, e.DrillDownValues.Count(), GetDataSet(e.DrillDownValues));
                    if(e.IsDrillUp)
                        DrillUpPerformed(this, args);
                    else
                        DrillDownPerformed(this, args);
                };
                interactivityController.MasterFilterCleared += (s, e) => {
                    MasterFilterCleared(s, new MasterFilterClearedEventArgs(DashboardItemName));
                };
                interactivityController.MasterFilterSet += (s, e) => {
                    MasterFilterSet(s, new MasterFilterSetEventArgs(DashboardItemName, GetCurrentSelection(), GetCurrentRange()));
                };
            }
            Update(itemModel);
        }

        /// <summary>
        /// Returns null without a controller and an empty dataset when no values are filtered.
        /// Column names come from the first tuple only. For a tuple whose Rows root path is Country
        /// then City, the columns are Country and City, and each tuple adds one row of unique
        /// values in that same order.
        /// </summary>
        public DashboardDataSet GetCurrentSelection() {
            var values = GetCurrentMasterFilterValues();
            if (values == null)
                return null;
            if (values.Count == 0)
                return new DashboardDataSet(new DashboardDataSetInternal());
            var availableAxisNames = values[0].AvailableAxisNames;
            var columnNames = new List<string>();
            foreach (var axisName in availableAxisNames) {
                var axisPoint = values[0].GetAxisPoint(axisName);
                columnNames.AddRange(axisPoint.RootPath.Select(p => p.Dimension.Name));
            }
            var dataSet = new DashboardDataSetInternal(columnNames);
            foreach (var item in values) {
                var columnValues = new List<object>();
                foreach (var axisName in item.AvailableAxisNames) {
                    columnValues.AddRange(item.GetAxisPoint(axisName).RootPath.Select(p => p.UniqueValue));
                }
                dataSet.AddRow(columnValues);
            }
            return new DashboardDataSet(dataSet);
        }
        /// <summary>
        /// Works only for a non-empty value list with a single target axis. For two values on an
        /// axis with dimensions Year, Quarter and Month, the columns are Year and Quarter. In all
        /// other cases it returns null.
        /// </summary>
        DashboardDataSet GetDataSet(IEnumerable<object> values) {
            if(values != null && values.Any() && TargetAxis.Count() == 1) {
                var valueCount = values.Count();
                var columnNames = MultiDimensionalData.GetDimensions(TargetAxis.Single()).Take(valueCount).Select(descriptor => descriptor.Name).ToList();
                var dataSet = new DashboardDataSetInternal(columnNames, new List<object>(values));
                return new DashboardDataSet(dataSet);
            }
            return null;
        }
        /// <summary>
        /// Records that the width is no longer the default from CreateDefaultWidth.
        /// </summary>
        public void OnItemWidthChanged() {
            IsItemWidthSet = true;
        }

        public void OnItemHeightChanged() {
            IsItemHeightSet = true;
        }

        public DashboardUnderlyingDataSet GetUnderlyingData(IList columnValues, IList rowValues, IList untypedColumnNames) {
            // Builds the state from the dashboard's current master-item states for this item, then
            // asks the data service for the rows behind the given values.
            var state = GetXpfState(DashboardViewModel.GetMasterItemsState(DashboardItemName));
            return XpfDataService.GetUnderlyingData(state, columnValues, rowValues, untypedColumnNames);
        }
        public virtual RangeFilterSelection GetCurrentRange() {
            return null;
        }

        /// <summary>
        /// The base LoadDataCore returns null, so ItemData stays null unless a subclass loads data.
        /// </summary>
        public void LoadData(List<DashboardItemState> masterItemsStates) {
            ItemData = LoadDataCore(GetXpfState(masterItemsStates));
        }
        /// <summary>
        /// With null data, loading completes at once. Otherwise the controller, view model and
        /// caption are updated straight away, the rest is queued on the control's dispatcher, and
        /// ItemState is returned before that queued work runs.
        /// </summary>
        public DashboardItemState OnLoadData(DashboardItemDataInfo dataInfo) {
            if(dataInfo == null) {
                CompleteLoadData();
                return ItemState;
            }
            if (InteractivityController != null)
                InteractivityController.OnDataLoaded(dataInfo.MDData);
            ItemViewModel = dataInfo.ViewModel;
            UpdateCaption();
            this.DashboardViewModel.DashboardControl.Dispatcher.BeginInvoke(new Action<DashboardItemDataInfo>(x => {
                OnLoadDataInternal(x);
            }), dataInfo);
            return ItemState;
        }

        /// <summary>
        /// The order matters: the subclass consumes the data first, then postponed selections are
        /// applied and the flags are set, and only then is OnLoaded raised.
        /// </summary>
        protected void OnLoadDataInternal(DashboardItemDataInfo dataInfo) {
            OnDataLoaded(dataInfo);
            CompleteLoadData();
            if(OnLoaded != null)
                OnLoaded(this, EventArgs.Empty);
        }

        /// <summary>
        /// Forcing the postponed action first applies any selection that arrived during loading.
        /// IsLoading then turns false, so later selections run without delay.
        /// </summary>
        void CompleteLoadData() {
            SetSelectionAction.PerformForce();
            IsLoading = false;
            IsLoaded = true;
            updateType = null;
        }

        string GetItemCaption(string caption) {
            string drillDownText = null;
            if(InteractivityController != null)
                drillDownText = InteractivityController.GetDrillDownText();
            return caption + drillDownText;
        }
        protected XpfItemState GetXpfState(List<DashboardItemState> masterItemsStates) {
            // Uses the update type stored by RaiseChanged, or Select when none is pending.
            return new XpfItemState(itemName, ItemState, masterItemsStates, updateType ?? XpfItemDataUpdateType.Select);
        }
        /// <summary>
        /// The base keeps only the filtered data; subclasses that need completeItemData override
        /// this.
        /// </summary>
        protected virtual void SetItemData(DashboardItemDataInfo itemData, DashboardItemDataInfo completeItemData) {
            ItemData = itemData;
        }
        protected virtual InteractivityControllerBase CreateInteractivityController(DataDashboardItem dataDashboardItem) {
            // Override this to give an item type its own controller; the base one uses TargetAxis.
            return new InteractivityController(TargetAxis, this, dataDashboardItem);
        }
        protected virtual DashboardItemDataInfo LoadDataCore(XpfItemState state) {
            return null;
        }
        protected virtual void OnDataLoaded(DashboardItemDataInfo result) {
        }
        protected virtual void OnMultiSelect() {
        }
        protected virtual void OnClearMasterFilter() {
        }
        public virtual void SelectDateTimePeriodInternal(string name) {
        }
        protected void ClearMasterFilterValues() {
            if(InteractivityController != null)
                InteractivityController.ClearMasterFilter();
        }
        protected bool CheckMouseButtonEventArgs(MouseButtonEventArgs args) {
            return args.ChangedButton == System.Windows.Input.MouseButton.Left;
        }
        /// <summary>
        /// Does nothing for a null or empty click, so the controller never gets an empty tuple
        /// list.
        /// </summary>
        protected virtual void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
            if (axisPointTuples == null || !axisPointTuples.Any())
                return;
            if(InteractivityController != null)
                InteractivityController.ProcessMouseClick(axisPointTuples);
        }
        /// <summary>
        /// Only a left-button double click reaches the controller.
        /// </summary>
        protected void ProcessMouseDoubleClick(MouseButtonEventArgs args, AxisPointTuple axisPointTuple) {
            if(InteractivityController != null && args.ChangedButton == MouseButton.Left)
                InteractivityController.ProcessMouseDoubleClick(axisPointTuple);
        }
        /// <summary>
        /// The drill-down state is what GetAxisPoint uses to expand partial values into full
        /// values.
        /// </summary>
        protected Dictionary<string, IList> GetDrillDownState() {
            return InteractivityController != null ? InteractivityController.GetDrillDownState() : null;
        }
        protected virtual void SetSelection(List<AxisPointTuple> values) {
        }

        /// <summary>
        /// The update type is stored before Changed is raised, so a reload started by the handler
        /// picks it up through GetXpfState.
        /// </summary>
        protected void RaiseChanged(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate, XpfItemDataUpdateType updateType = XpfItemDataUpdateType.Select) {
            this.updateType = updateType;
            if(Changed != null)
                Changed(this, new ViewModelChangeEventArgs(itemName, selectMasterFilterItem, selectAffectedItems, forceUpdate));
        }
        IList<ClusterDto> IInteractivityClient.ClustersContent {
            get { return ItemData == null ? null : ItemData.ClustersContent; }
        }
        void IInteractivityClient.SetSelection(List<AxisPointTuple> values) {
            // Goes through the postponed action, so while IsLoading is true, SetSelection runs
            // only after loading completes.
            SetSelectionAction.PerformPostpone(() => SetSelection(values));
        }
        void IInteractivityClient.RaiseInteractivityPerformed(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate) {
            RaiseChanged(selectMasterFilterItem, selectAffectedItems, forceUpdate);
        }

        /// <summary>
        /// Returns an empty list, not null, before the first load completes or when there is no
        /// controller.
        /// </summary>
        protected virtual IList<DevExpress.DashboardCommon.Printing.DimensionFilterValues> GetMasterFilterValues() {
            if (!IsLoaded || InteractivityController == null)
                return new List<DevExpress.DashboardCommon.Printing.DimensionFilterValues>();
            return InteractivityController.GetMasterFilterValues();
        }
        IList<DevExpress.DashboardCommon.Printing.DimensionFilterValues> IDashboardInteractivityItem.GetMasterFilterValues() {
            return GetMasterFilterValues();
        }
        void IDashboardInteractivityItem.SetItemData(DashboardItemDataInfo itemData, DashboardItemDataInfo completeItemData) {
            SetItemData(itemData, completeItemData);
        }
        /// <summary>
        /// Throws if the two states belong to differently named items. It copies the other item's
        /// controller state only when the states differ and returns true only then. The other item
        /// is cast to this base class.
        /// </summary>
        bool IDashboardInteractivityItem.Assign(IDashboardInteractivityItem item) {
            if(InteractivityController != null && InteractivityController.ItemState != null) {
                if(InteractivityController.ItemState.ItemName != item.ItemState.ItemName)
                    throw new InvalidOperationException(string.Format("The {0} dashboard item has the invalid DashboardItemState.ItemName property value", itemName));
                if(!InteractivityController.ItemState.IsEquals(item.ItemState)) {
                    InteractivityControllerBase controller = ((BaseDashboardItemViewModelXpf)item).InteractivityController;
                    InteractivityController.Assign(controller);
                    return true;
                }
            }
            return false;
        }
        void IDashboardInteractivityItem.AssignClientState(IDashboardInteractivityItem item) {
            AssignClientState(item);
        }
        protected virtual void AssignClientState(IDashboardInteractivityItem item) {
        }
        object IDashboardControlResourceSearcher.FindResource(DashboardControlThemeKeys key) {
            // Resources are looked up on the dashboard control under the editor theme currently
            // applied to it.
            return DashboardViewModel.DashboardControl.FindResource(new DashboardControlThemeKeyExtension() { ResourceKey = key, ThemeName = GetThemeName() });
        }
        protected string GetThemeName() {
            return ThemeHelper.GetEditorThemeName(DashboardViewModel.DashboardControl);
        }

        /// <summary>
        /// Slices the flat value list by each axis's dimension count. With axis A having two
        /// dimensions and axis B one, the values x, y, z give A x and y and give B z. Axes that
        /// yield no point are skipped, and null is returned when none do.
        /// </summary>
        AxisPointTuple GetTuple(IEnumerable<object> value) {
            IList<AxisPoint> axisPoints = new List<AxisPoint>();
            int index = 0;
            foreach(var axisName in TargetAxis) {
                int valueCount = MultiDimensionalData.GetAxis(axisName).Dimensions.Count;
                List<object> axisValues = value.Skip(index).Take(valueCount).ToList();
                index += valueCount;
                AxisPoint axisPoint = GetAxisPoint(axisName, axisValues);
                if(axisPoint != null)
                    axisPoints.Add(axisPoint);
            }
            if(axisPoints.Count > 0)
                return new AxisPointTuple(axisPoints);
            return null;
        }

        /// <summary>
        /// Rows that cannot be resolved are dropped, so the result can be shorter than the input.
        /// </summary>
        protected List<AxisPointTuple> GetTuples(IEnumerable<IEnumerable> values) {
            var list = new List<AxisPointTuple>();
            foreach(IEnumerable<object> value in values) {
                AxisPointTuple tuple = GetTuple(value);
                if(tuple != null)
                    list.Add(tuple);
            }
            return list;
        }

        /// <summary>
        /// Returns null when the data is empty. A null list, or a single null value, means the axis
        /// root. Other values are first expanded with the current drill-down state before the point
        /// is looked up by unique values.
        /// </summary>
        AxisPoint GetAxisPoint(string axisName, IList dimensionValues) {
            if(!MultiDimensionalData.IsEmpty) {
                if(dimensionValues == null || (dimensionValues.Count == 1 && dimensionValues[0] == null))
                    return MultiDimensionalData.GetAxisRoot(axisName);
                else {
                    IList<object> fullValues = DataUtils.GetFullValue(axisName, dimensionValues, GetDrillDownState());
                    return MultiDimensionalData.GetAxisPointByUniqueValues(axisName, fullValues.ToArray());
                }
            }
            return null;
        }

        /// <summary>
        /// Every item reports the same shared set of Excel export options.
        /// </summary>
        public override IList<string> GetExcelProperties() {
            return ExcelPropertiesContainer.ExportToExcelItemOptions;
        }
    }

}
