using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Xpf.Dashboard.Themes;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DevExpress.DashboardWpf.Internal {
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IDashboardInteractivityItem {
        /// <summary>
        /// The name that the provider's GetItem and GetMasterItem look items up by.
        /// </summary>
        string DashboardItemName { get; }
        bool IsLoaded { get; set; }
        bool IsLoading { get; set; }
        bool HasSelection { get; }
        /// <summary>
        /// When true, CompleteItemData is expected beside ItemData.
        /// </summary>
        bool IsCompleteDataNeeded { get; }
        DashboardItemState ItemState { get; }
        DashboardItemDataInfo ItemData { get; }
        DashboardItemDataInfo CompleteItemData { get; }

        event EventHandler<ViewModelChangeEventArgs> Changed;
        event EventHandler OnLoaded;

        /// <summary>
        /// Both data sets are passed together so the partial and complete data stay in step.
        /// </summary>
        void SetItemData(DashboardItemDataInfo itemData, DashboardItemDataInfo completeItemData);
        void Update(XpfItemModel itemModel);
        /// <summary>
        /// Takes the states of the master items so the data load can respect their filters.
        /// </summary>
        void LoadData(List<DashboardItemState> masterItemStates);
        /// <summary>
        /// The bool result reports whether the state of the given item could be taken over.
        /// </summary>
        bool Assign(IDashboardInteractivityItem item);
        void AssignClientState(IDashboardInteractivityItem item);
        /// <summary>
        /// Turns loaded data into the item state it leads to.
        /// </summary>
        DashboardItemState OnLoadData(DashboardItemDataInfo result);
        IList<DimensionFilterValues> GetMasterFilterValues();
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IDashboardInteractivityItemProvider {
        DashboardControl DashboardControl { get; }

        IEnumerable<string> GetItems();
        IDashboardInteractivityItem GetItem(string name);
        IDashboardInteractivityItem GetMasterItem(string name);
        /// <summary>
        /// masterItemStates carries the master filter states that the requested data depends on.
        /// </summary>
        DashboardItemDataInfo GetItemData(string name, List<DashboardItemState> masterItemStates);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IDashboardControlResourceSearcher {
        object FindResource(DashboardControlThemeKeys key);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IMapResourceSearcher {
        object FindResource(MapItemThemeKeys key);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IKpiInteractivityElement {
        AxisPoint AxisPoint { get; }
        bool IsHighlighted { get; set; }
        bool IsSelected { get; set; }
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IGridInteractivityController {
        DashboardItemState ItemState { get; }

        /// <summary>
        /// A row handle maps to the array of dimension values for that row; GetValueIndex maps such
        /// an array back to its index.
        /// </summary>
        object[] GetValues(int rowHandle);
        int GetValueIndex(object[] value);
        /// <summary>
        /// Raises the event that tells listeners a master filter was set from the grid.
        /// </summary>
        void RaiseMasterFilterSet();
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IGridInteractivityClient : IInteractivityClient {
        /// <summary>
        /// Reads one dimension's value from a grid row, by dimension id.
        /// </summary>
        object GetDataRowValue(int rowHandle, string dimensionId);
        int GetValueIndex(object[] value);
        AxisPointTuple GetTuple(object[] value);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IInteractivityClient {
        IList<ClusterDto> ClustersContent { get; }

        void SetSelection(List<AxisPointTuple> values);
        /// <summary>
        /// The three flags choose whether the master filter item is selected, whether affected
        /// items are selected, and whether an update is forced.
        /// </summary>
        void RaiseInteractivityPerformed(bool selectMasterFilterItem, bool selectAffectedItems, bool forceUpdate);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IRangeInteractivityClient {
        ValueFormatViewModel FormatModel { get; }
        /// <summary>
        /// A range selection is a pair of start and end values.
        /// </summary>
        void SetSelection(Tuple<object, object> selection);
        Tuple<object, object> GetSelection();
    }

    interface IDashboardService {
        /// <summary>
        /// Gives internal code access to the data service used by the dashboard.
        /// </summary>
        IXPFService DataService { get; }
    }

    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IExportOptionsContainer {
        void Export();
        void Reset();
        string Caption { get; }
        /// <summary>
        /// Lets the panel disable Reset when there is nothing to reset.
        /// </summary>
        bool CanReset();
    }

    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface ILayoutItemViewModel {
        /// <summary>
        /// The Set flags record whether a width or height was given, apart from the GridLength
        /// value itself.
        /// </summary>
        bool IsItemWidthSet { get; set; }
        bool IsItemHeightSet { get; set; }
        GridLength ItemWidth { get; set; }
        GridLength ItemHeight { get; set; }
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IBaseDashboardViewModel {
        DevExpress.Mvvm.BindableBase Title { get; }
        IDashboardItemWrapper Layout { get; }
        void Invalidate(Action action);
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IDashboardItemWrapper {
        ILayoutItemViewModel ViewModel { get; }
        IEnumerable<IDashboardItemWrapper> Children { get; }
    }
    /// <exclude />
    /// <summary>
    /// For internal use.
    /// </summary>
    public interface IDashboardItemViewModelXpf {
        string DashboardItemName { get; }
        DashboardItemType ItemType { get; }
    }
    /// <exclude />
    /// <summary>
    /// The rendered size of an item's panel, for exporting it at that size.
    /// </summary>
    public interface ILayoutItemSizeService {
        double ActualWidth { get; }
        double ActualHeight { get; }
    }
}
