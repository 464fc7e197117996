/*
 * Translates a grid's row selection into the master filter values of a dashboard item state, with
 * one strategy per interactivity mode: none, a single row, or several rows. Each strategy works
 * with row indexes. Controller.GetValues turns an index into the values stored in
 * ItemState.MasterFilterValues, and GetValueIndex maps stored values back to an index. BeginUpdate
 * rebuilds the selection from the state, EndUpdate writes it back, and selection changes call
 * PerformMasterFilter to raise the controller's master-filter event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using DevExpress.Xpf.Core;
using DevExpress.DashboardCommon;
namespace DevExpress.DashboardWpf.Internal {
	public abstract class GridInteractivityBehavior {
		readonly IGridInteractivityController controller;
		public abstract object CurrentItem { get; set; }
		public abstract IList SelectedItems { get; }
		protected IGridInteractivityController Controller { get { return controller; } }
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
		/// Raised after the state's master filter values have been updated, so listeners read the
		/// new values.
		/// </summary>
		protected void PerformMasterFilter() {
			controller.RaiseMasterFilterSet();
		}
		/// <summary>
		/// The base ignores the indexes; the filtering subclasses override it.
		/// </summary>
		public virtual void UpdateSelection(List<int> indexes) { }
	}
	/// <summary>
	/// CurrentItem is stored without any effect on the state, and there is never a selection list.
	/// </summary>
	public class GridNonInteractivityBehavior : GridInteractivityBehavior {
		public override object CurrentItem { get; set; }
		public override IList SelectedItems { get { return null; } }
		public GridNonInteractivityBehavior(IGridInteractivityController controller) : base(controller) { }
		public override void BeforeDrillDown() { }
		public override void BeginUpdate() { }
		public override void EndUpdate() { }
	}
	/// <summary>
	/// Holds one boxed row index, or null when no row is current; the state holds at most one
	/// filter value set from this class.
	/// </summary>
	public class GridSingleFilterInteractivityBehavior : GridInteractivityBehavior {
		object currentItem;
		public override IList SelectedItems { get { return null; } }
		public override object CurrentItem {
			get { return currentItem; }
			// Equal values are ignored. Setting null when a row is current selects row 0 instead
			// of clearing: with current row 3, setting null makes row 0 the filter and raises the
			// event. Non-null values must be int, or the cast throws.
			set {
				if (Object.Equals(value, currentItem)) return;
				if (value == null) {
					if(currentItem != null) {
						SetCurrentItem(0);
					}
					return;
				}
				int intValue = (int)value;
				if (currentItem != null) {
					if ((int)currentItem != intValue) {
						SetCurrentItem(intValue);
					}
				} else {
					SetCurrentItem(intValue);
				}
			}
		}
		/// <summary>
		/// Replaces the single stored filter value and raises the master-filter event.
		/// </summary>
		void SetCurrentItem(int newValue) {
			currentItem = newValue;
			ItemState.MasterFilterValues.Clear();
			ItemState.MasterFilterValues.Add(Controller.GetValues(newValue));
			PerformMasterFilter();
		}
		public GridSingleFilterInteractivityBehavior(IGridInteractivityController controller) : base(controller) { }
		/// <summary>
		/// Clears the row without touching the state or raising an event, so OnDataLoaded picks row
		/// 0 after the drill-down.
		/// </summary>
		public override void BeforeDrillDown() {
			currentItem = null;
		}
		/// <summary>
		/// Syncs currentItem from the first stored value without raising anything; an empty state
		/// leaves it unchanged.
		/// </summary>
		public override void BeginUpdate() {
			if (ItemState.MasterFilterValues.Count > 0) {
				int newCurrentItem = Controller.GetValueIndex(ItemState.MasterFilterValues[0]);
				if (!Object.Equals(currentItem, newCurrentItem)) {
					currentItem = newCurrentItem;
				}
			}
		}
		public override void EndUpdate() { }
		/// <summary>
		/// With no current row, row 0 becomes the default; its values are appended without clearing
		/// the state and without raising the event.
		/// </summary>
		public override void OnDataLoaded() {
			base.OnDataLoaded();
			if (currentItem == null) {
				int newValue = 0;
				currentItem = newValue;
				ItemState.MasterFilterValues.Add(Controller.GetValues(newValue));
			}
		}
		public override void Assign(GridInteractivityBehavior gridInteractivityBehavior) {
			base.Assign(gridInteractivityBehavior);
			this.currentItem = gridInteractivityBehavior.CurrentItem;
		}
		/// <summary>
		/// Uses only the first index, so the list must be non-empty; the setter raises the event if
		/// the row changes.
		/// </summary>
		public override void UpdateSelection(List<int> indexes) {
			CurrentItem = indexes[0];
		}
	}
	public class GridMultipleFilterInteractivityBehavior : GridInteractivityBehavior {
		ObservableCollectionCore<int> selection = new ObservableCollectionCore<int>();
		public override IList SelectedItems { get { return selection; } }
		public override object CurrentItem { get; set; }
		public GridMultipleFilterInteractivityBehavior(IGridInteractivityController controller) : base(controller) { }
		public override void ClearMasterFilter() {
			selection.Clear();
		}
		public override void BeforeDrillDown() { }
		/// <summary>
		/// Detaches the handler and swaps in a fresh collection, so rebuilding from the state
		/// doesn't write back to it; the handler stays detached until EndUpdate.
		/// </summary>
		public override void BeginUpdate() {
			selection.CollectionChanged -= OnSelectionChanged;
			selection = new ObservableCollectionCore<int>();
			foreach (var values in ItemState.MasterFilterValues) {
				selection.Add(Controller.GetValueIndex(values));
			}
		}
		/// <summary>
		/// Rewrites the state from the selection, dropping -1 indexes, before re-attaching the
		/// handler.
		/// </summary>
		public override void EndUpdate() {
			ItemState.MasterFilterValues.Clear();
			ItemState.MasterFilterValues.AddRange(GetValues(selection));
			this.selection.CollectionChanged += OnSelectionChanged;
		}
		public override void Assign(GridInteractivityBehavior gridInteractivityBehavior) {
			base.Assign(gridInteractivityBehavior);
			Assign(gridInteractivityBehavior.SelectedItems);
		}
		/// <summary>
		/// The handler is detached while copying, so the copied rows neither change the state nor
		/// raise the filter event.
		/// </summary>
		void Assign(IList values) {
			selection.CollectionChanged -= OnSelectionChanged;
			selection.Clear();
			if (values != null) {
				foreach (var value in values) {
					selection.Add((int)value);
				}
			}
			selection.CollectionChanged += OnSelectionChanged;
		}
		/// <summary>
		/// Mirrors each collection change onto MasterFilterValues at the same positions, then
		/// raises the filter event once per change.
		/// </summary>
		void OnSelectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			switch(e.Action) {
				case NotifyCollectionChangedAction.Reset:
					ItemState.MasterFilterValues.Clear();
					ItemState.MasterFilterValues.AddRange(GetValues(selection));
					break;
				case NotifyCollectionChangedAction.Replace:
					ItemState.MasterFilterValues.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
					ItemState.MasterFilterValues.InsertRange(e.NewStartingIndex, GetValues(e.NewItems));
					break;
				case NotifyCollectionChangedAction.Add:
					ItemState.MasterFilterValues.AddRange(GetValues(e.NewItems));
					break;
				case NotifyCollectionChangedAction.Remove:
					ItemState.MasterFilterValues.RemoveRange(e.OldStartingIndex, e.OldItems.Count);
					break;
			}
			PerformMasterFilter();
		}
		IList<object[]> GetValues(IList rows) {
			var result = new List<object[]>();
			foreach (var row in rows) {
				// Row -1 is skipped, so such a row adds no filter value.
				int index = (int)row;
				if (index != -1)
					result.Add(Controller.GetValues(index));
			}
			return result;
		}
		/// <summary>
		/// Replaces the selection silently, rewrites the state once and raises one event, instead
		/// of one event per added row.
		/// </summary>
		public override void UpdateSelection(List<int> indexes) {
			Assign(indexes);
			ItemState.MasterFilterValues.Clear();
			ItemState.MasterFilterValues.AddRange(GetValues(indexes));
			PerformMasterFilter();
		}
	}
}
