using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// Loads the data of a batch of items off the calling thread and hands each result to its
	/// item on the calling thread's dispatcher. An item is loaded after the masters of the same
	/// batch it depends on, with their new states; other masters count with the state they had
	/// when the batch started. A cancelled batch hands on nothing more.
	/// </summary>
	public class AsyncLoader {
		readonly Dictionary<string, DashboardItemState> loadedStates = new Dictionary<string, DashboardItemState>();
		Dictionary<string, IList<string>> itemToMasterGraph;
		Dictionary<string, List<DashboardItemState>> startStates;
		IDashboardInteractivityItemProvider itemProvider;
		CancellationToken cancellationToken;
		DashboardErrorViewModel dashboardError;
		Dispatcher dispatcher;
		List<string> order;
		public void Load(Dictionary<string, IList<string>> itemToMasterGraph, Dictionary<string, IEnumerable<DashboardItemState>> initialStates, IDashboardInteractivityItemProvider itemProvider, CancellationToken cancellationToken, DashboardErrorViewModel dashboardError) {
			this.itemToMasterGraph = itemToMasterGraph;
			this.startStates = initialStates.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
			this.itemProvider = itemProvider;
			this.cancellationToken = cancellationToken;
			this.dashboardError = dashboardError;
			this.dispatcher = Dispatcher.CurrentDispatcher;
			this.order = GetLoadOrder(itemToMasterGraph);
			LoadNext(0);
		}
		/// <summary>
		/// The data is fetched on a worker thread; the result goes to the item on the dispatcher,
		/// which then starts the next item.
		/// </summary>
		void LoadNext(int index) {
			if(index == order.Count || cancellationToken.IsCancellationRequested)
				return;
			string itemName = order[index];
			List<DashboardItemState> masterStates = itemToMasterGraph[itemName].Select(master => loadedStates.ContainsKey(master) ? loadedStates[master] : GetStartState(startStates, itemName, master))
				.Where(state => state != null && !state.IsEmpty()).ToList();
			Task.Factory.StartNew(() => {
				DashboardItemDataInfo data = null;
				Exception error = null;
				try {
					data = itemProvider.GetItemData(itemName, masterStates);
				} catch(Exception e) {
					error = e;
				}
				dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => OnItemDataLoaded(index, data, error)));
			});
		}
		void OnItemDataLoaded(int index, DashboardItemDataInfo data, Exception error) {
			if(cancellationToken.IsCancellationRequested)
				return;
			IDashboardInteractivityItem item = itemProvider.GetItem(order[index]);
			if(error != null) {
				dashboardError.HasErrors = true;
				dashboardError.ErrorMessage = error.Message;
			} else {
				item.SetItemData(data, item.IsCompleteDataNeeded ? item.CompleteItemData : null);
			}
			loadedStates[order[index]] = item.OnLoadData(data);
			LoadNext(index + 1);
		}
		static DashboardItemState GetStartState(Dictionary<string, List<DashboardItemState>> startStates, string itemName, string masterName) {
			List<DashboardItemState> states;
			return startStates.TryGetValue(itemName, out states) ? states.FirstOrDefault(state => state.ItemName == masterName) : null;
		}
		/// <summary>
		/// Masters of the batch come before the items they filter; a cycle is broken in batch order.
		/// </summary>
		static List<string> GetLoadOrder(Dictionary<string, IList<string>> itemToMasterGraph) {
			List<string> order = new List<string>();
			List<string> rest = itemToMasterGraph.Keys.ToList();
			while(rest.Count > 0) {
				string next = rest.FirstOrDefault(name => itemToMasterGraph[name].All(master => !rest.Contains(master) || master == name)) ?? rest[0];
				order.Add(next);
				rest.Remove(next);
			}
			return order;
		}
	}
}
