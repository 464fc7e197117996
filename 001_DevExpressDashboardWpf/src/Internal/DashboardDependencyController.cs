/*
 * Tracks which dashboard items filter which others and batches their reloads. The constructor
 * builds two graphs from the dashboard: each item to the master-filter items it depends on, and
 * each master to the items it affects. It then subscribes to every item's events and marks all
 * items as pending in ItemToMaster. Item changes add entries to that pending set and restart a 350
 * ms DispatcherTimer, so a burst of changes ends in one OnLoadData event unless ForceUpdate raises
 * it at once. The public LoadData takes the pending set, gathers non-empty master states, cancels
 * any earlier load and starts an AsyncLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;

namespace DevExpress.DashboardWpf.Internal
{
    public class DashboardDependencyController
    {
        protected Dictionary<string, IList<string>> ItemToMasterGraph { get { return itemToMasterGraph; } }
        protected Dictionary<string, IList<string>> MasterToItemGraph { get { return masterToItemGraph; } }
        protected IDashboardInteractivityItemProvider ItemProvider { get { return itemProvider; } }
        /// <summary>
        /// Pending reload set: item name to the master items whose state it must be loaded with.
        /// Emptied when a load starts; item changes add to it.
        /// </summary>
        protected Dictionary<string, IList<string>> ItemToMaster {
            get;
            private set;
        }
        readonly Dictionary<string, IList<string>> itemToMasterGraph = new Dictionary<string, IList<string>>();
        readonly Dictionary<string, IList<string>> masterToItemGraph = new Dictionary<string, IList<string>>();
        readonly Dashboard dashboard;
        readonly IDashboardInteractivityItemProvider itemProvider;
        readonly DispatcherTimer timer;
        CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Debounce delay in milliseconds: every item change stops and restarts the timer, so
        /// OnLoadData fires only after 350 ms pass with no further change.
        /// </summary>
        internal const int InteractivityTimerInterval = 350;
        public DashboardDependencyController(Dashboard dashboard, IDashboardInteractivityItemProvider itemProvider)
        {
            this.dashboard = dashboard;
            this.itemProvider = itemProvider;
            // Both graphs use Dictionary.Add, so a name returned twice by GetItems would throw
            // ArgumentException; every listed item gets an entry, possibly an empty list.
            foreach (string itemName in itemProvider.GetItems())
            {
                FillMasterFilterItems(itemName);
                FillAffectedItems(itemName);
                IDashboardInteractivityItem item = itemProvider.GetItem(itemName);
                item.Changed += OnItemChanged;
                // A finished load is forwarded as an OnChanged notification only; it does not
                // queue a reload.
                item.OnLoaded += (sender, e) =>
                {
                    RaiseItemChanged(sender);
                };
            }
            // No OnLoadData handler can be attached while the constructor runs, so this call only
            // fills the pending set and clears IsLoaded on each item; the timer is not needed yet
            // and is created afterwards.
            InvalidateAllItems();
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromMilliseconds(InteractivityTimerInterval);
            timer.Tick += OnTimerTick;
        }
        /// <summary>
        /// Rebuilds the pending set for every item. For two items that filter each other,
        /// MasterItemHasSelection decides which direction is kept. For example, with A before B in
        /// dashboard.Items and neither selected, item A drops master B (index 0 is not greater than
        /// 1) while item B keeps A, so B loads filtered by A and A loads unfiltered.
        /// </summary>
        public void InvalidateAllItems()
        {
            ItemToMaster = new Dictionary<string, IList<string>>();
            foreach (var item in itemToMasterGraph)
            {
                var itemName = item.Key;
                // Works on a copy because removing from item.Value while iterating over it would
                // throw, and it would also change the graph itself.
                var itemMasterItems = new List<string>(item.Value);
                foreach (var itemMasterItem in item.Value) {
                    if (itemToMasterGraph.ContainsKey(itemMasterItem) && itemToMasterGraph[itemMasterItem].Contains(itemName) && !MasterItemHasSelection(itemName, itemMasterItem))
                    {
                        itemMasterItems.Remove(itemMasterItem);
                    }
                }
                InvalidateItem(itemName, itemMasterItems);
            }
            RaiseLoadData();
        }
        /// <summary>
        /// Signals the token passed to the previous AsyncLoader.Load call before replacing it, then
        /// marks every item in the batch as loading before the load starts.
        /// </summary>
        protected virtual void LoadData(Dictionary<string, IList<string>> itemToMasterGraph, Dictionary<string, IEnumerable<DashboardItemState>> initialStates, DashboardErrorViewModel dashboardError)
        {
            if (cancellationTokenSource != null && !cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Cancel();
            }
            cancellationTokenSource = new CancellationTokenSource();
            foreach (string itemName in itemToMasterGraph.Keys)
            {
                itemProvider.GetItem(itemName).IsLoading = true;
            }
            var loader = new AsyncLoader();
            loader.Load(itemToMasterGraph, initialStates, itemProvider, cancellationTokenSource.Token, dashboardError);
        }
        /// <summary>
        /// Every item gets an entry, possibly an empty list, which later lookups by item name rely
        /// on.
        /// </summary>
        void FillMasterFilterItems(string itemName)
        {
            var masterFilterItems = new List<string>();
            // The master name is added only if the provider has a master view model for it.
            foreach (string masterFilterItem in DevExpress.DashboardCommon.Native.DashboardExportModelConfigurator.GetMasterFilterItems(dashboard, itemName))
            {
                if(itemProvider.GetMasterItem(masterFilterItem) != null) {
                    masterFilterItems.Add(masterFilterItem);
                }
            }
            itemToMasterGraph.Add(itemName, masterFilterItems);
        }
        /// <summary>
        /// Only items that can act as masters get a non-empty list: filter elements, range filters,
        /// or items with drill-down or a master filter mode. A grouped master whose group is a
        /// master filter affects items that don't ignore master filters and are ungrouped or in its
        /// group, plus items in other groups whose group doesn't ignore them. A grouped master in a
        /// non-filtering group affects only its own group. An ungrouped master affects items that
        /// don't ignore master filters and whose group, if any, doesn't ignore them.
        /// </summary>
        void FillAffectedItems(string masterItemName)
        {
            var item = new List<string>();
            var masterItem = dashboard.Items[masterItemName] as DataDashboardItem;
            if (masterItem != null)
            {
                var interactivity = masterItem.InteractivityOptionsBase as DashboardItemInteractivityOptions;
                if (masterItem is FilterElementDashboardItem || masterItem is RangeFilterDashboardItem || interactivity != null && (interactivity.IsDrillDownEnabled || interactivity.MasterFilterMode != DashboardItemMasterFilterMode.None))
                {
                    var dataItems = new List<DataDashboardItem>(dashboard.Items.Where(item1 => item1 is DataDashboardItem).Cast<DataDashboardItem>());
                    IEnumerable<DataDashboardItem> affectedItems = null;
                    if (masterItem.Group != null)
                    {
                        if (masterItem.Group.InteractivityOptions.IsMasterFilter)
                        {
                            affectedItems = dataItems.Where(
                                item1 => item1 != masterItem &&
                                         (!item1.InteractivityOptionsBase.IgnoreMasterFilters &&
                                             (item1.Group == null || item1.Group == masterItem.Group) ||
                                             item1.Group != null && item1.Group != masterItem.Group && !((FilterableDashboardItemInteractivityOptions)item1.Group.InteractivityOptions).IgnoreMasterFilters));
                        }
                        else
                        {
                            affectedItems = dataItems.Where(item1 => item1 != masterItem && item1.Group == masterItem.Group);
                        }
                    }
                    else
                    {
                        affectedItems = dataItems.Where(item1 => item1 != masterItem && !item1.InteractivityOptionsBase.IgnoreMasterFilters && (item1.Group == null || (item1.Group != null && !((FilterableDashboardItemInteractivityOptions)item1.Group.InteractivityOptions).IgnoreMasterFilters)));
                    }
                    item.AddRange(affectedItems.Select(item1 => item1.ComponentName));
                }
            }
            // Walks backwards so removals don't shift the indexes still to be visited; names the
            // provider has no view model for are dropped.
            for (int i = item.Count - 1; i >= 0; i--) {
                string itemName = item[i];
                if(itemProvider.GetItem(itemName) == null) {
                    item.Remove(itemName);
                }
            }
            masterToItemGraph.Add(masterItemName, item);
        }
        /// <summary>
        /// Decides whether masterItemName should stay a filter source for itemName. Master selected
        /// and item not: true. Both selected: true only if the item comes later in dashboard.Items.
        /// Master not selected and item selected: false. Neither selected: the same order test
        /// decides.
        /// </summary>
        bool MasterItemHasSelection(string itemName, string masterItemName) {
           List<string> itemNames = dashboard.Items.Select(i => i.ComponentName).ToList();
           Func<List<string>, bool> indexCondition = (itemNames1) => itemNames1.IndexOf(itemName) > itemNames1.IndexOf(masterItemName);
            bool masterItemHasSelection = itemProvider.GetMasterItem(masterItemName).HasSelection;
            bool itemHasSelection = itemProvider.GetItem(itemName).HasSelection;
            if (masterItemHasSelection) {
                return !itemHasSelection || indexCondition(itemNames);
            } else {
                if (itemHasSelection)
                    return false;
                else
                    return indexCondition(itemNames);
            }
        }
        void OnItemChanged(object sender, ViewModelChangeEventArgs e)
        {
            // Stopping first means the Start at the end resets the 350 ms wait. The ForceUpdate
            // path returns with the timer stopped, because everything pending is loaded now.
            timer.Stop();
            if (e.SelectMasterFilterItem) {
                InvalidateItem(e.ItemName);
            }
            if (e.SelectAffectedItems) {
                InvalidateAffectedItems(e.ItemName);
            }
            RaiseItemChanged(sender);
            if (e.ForceUpdate) {
                RaiseLoadData();
                return;
            }
            timer.Start();
        }
        /// <summary>
        /// If the item is already pending, its existing master list is kept and the new one is
        /// ignored; a null list becomes an empty one.
        /// </summary>
        void InvalidateItem(string itemName, IList<string> masterItemNames = null) {
            itemProvider.GetItem(itemName).IsLoaded = false;
            if (!ItemToMaster.ContainsKey(itemName))
                ItemToMaster[itemName] = masterItemNames ?? new List<string>();
        }
        /// <summary>
        /// For each item the master affects, keeps the masters that are this master itself or are
        /// also affected by it, then drops those MasterItemHasSelection rejects. The name must be a
        /// key of masterToItemGraph, or the lookup throws.
        /// </summary>
        void InvalidateAffectedItems(string masterItemName)
        {
            foreach (string itemName in masterToItemGraph[masterItemName]) {
                IList<string> itemMasterItems = itemToMasterGraph[itemName];
                var itemsToInvalidate = itemMasterItems.Where(itemMasterItem => masterItemName == itemMasterItem || masterToItemGraph[masterItemName].Contains(itemMasterItem)).ToList();
                for (int i = itemsToInvalidate.Count - 1; i >= 0; i--) {
                    if(!MasterItemHasSelection(itemName, itemsToInvalidate[i]))
                        itemsToInvalidate.Remove(itemsToInvalidate[i]);
                }
                InvalidateItem(itemName, itemsToInvalidate);
            }
        }
        public void ForceInvalidateItem(string itemName) {
            InvalidateItem(itemName);
            InvalidateAffectedItems(itemName);
        }
        /// <summary>
        /// An empty pending set means nothing to load. The set is swapped for a new one before
        /// loading, so changes arriving during the load start the next batch.
        /// </summary>
        public virtual void LoadData(DashboardErrorViewModel dashboardError) 
        {
            if (ItemToMaster.Count == 0)
                return;
            var itemToMaster = ItemToMaster;
            ItemToMaster = new Dictionary<string, IList<string>>();
            LoadData(itemToMaster, GetInitialStates(itemToMaster.Keys), dashboardError);
        }
        /// <summary>
        /// Unlike GetInitialStates, this includes every master's state, empty ones too.
        /// </summary>
        internal List<DashboardItemState> GetMasterItemsState(string itemName)
        {
            return itemToMasterGraph[itemName].Select(m => itemProvider.GetMasterItem(m).ItemState).ToList();
        }
        /// <summary>
        /// Reads the full master list from itemToMasterGraph, not the reduced lists stored in the
        /// pending set. Items whose master states are all empty are left out.
        /// </summary>
        Dictionary<string, IEnumerable<DashboardItemState>> GetInitialStates(IEnumerable<string> items)
        {
            var result = new Dictionary<string, IEnumerable<DashboardItemState>>();
            foreach (string itemName in items)
            {
                IList<string> masterItems = itemToMasterGraph[itemName];
                // The Where sequence is deferred: Count() enumerates it once, and the stored
                // sequence re-reads the master states each time it is enumerated later.
                var states = masterItems.Select(m => itemProvider.GetMasterItem(m).ItemState).Where(s => !InteractivityExtensions.IsEmpty(s));
                if (states.Count() > 0)
                {
                    result.Add(itemName, states);
                }
            }
            return result;
        }
        void RaiseItemChanged(object sender)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list.
            EventHandler handler = OnChanged;
            if (handler != null)
            {
                handler(sender, EventArgs.Empty);
            }
        }
        void RaiseLoadData()
        {
            EventHandler handler = OnLoadData;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
        void OnTimerTick(object sender, EventArgs e)
        {
            // Stopping makes the timer fire once per burst of changes instead of repeating every
            // 350 ms.
            timer.Stop();
            RaiseLoadData();
        }
        public event EventHandler OnChanged;
        public event EventHandler OnLoadData;
    }
}
