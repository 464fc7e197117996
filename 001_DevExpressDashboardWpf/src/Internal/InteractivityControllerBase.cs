/*
 * Defines the common surface that item view models use for clicks, drill actions and master
 * filters. By default every query returns false or a new empty collection and every action does
 * nothing. The exceptions are ClearMasterFilter, which empties the state's filter values and
 * range, and GetDrillDownText, which builds a caption from the state's drill values. Subclasses
 * override what their item supports and report changes through the protected Raise methods, which
 * do nothing when no handler is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardWpf.Internal {
	/// <summary>
	/// Base of the item controllers: by default no button is shown or enabled and every action
	/// does nothing. Derived controllers raise their events through the Raise* helpers.
	/// </summary>
	public abstract class InteractivityControllerBase {
		/// <summary>
		/// The state every base method reads and changes; each subclass decides where it lives.
		/// </summary>
		public abstract DashboardItemState ItemState { get; }
		public virtual bool IsMultiSelectButtonVisible { get { return false; } }
		public virtual bool IsClearMasterFilterButtonVisible { get { return false; } }
		public virtual bool IsDrillUpButtonVisible { get { return false; } }
		public virtual bool IsSelectElementButtonVisible { get { return false; } }
		public virtual bool IsMultiSelectButtonEnabled { get { return false; } }
		public virtual bool IsClearMasterFilterButtonEnabled { get { return false; } }
		public virtual bool IsDrillUpButtonEnabled { get { return false; } }
		public virtual bool IsInteractivityEnabled { get { return false; } }
		public virtual bool CanPerformDrillDown { get { return false; } }
		public virtual bool CanSetMasterFilter { get { return false; } }

		public event EventHandler<DrillDownPerformedEventArgs> DrillDownPerformed;
		public event EventHandler MasterFilterSet;
		public event EventHandler MasterFilterCleared;

		public virtual void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
		}
		public virtual void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
		}
		/// <summary>
		/// Empties the filter values and the range selection of the item state.
		/// </summary>
		public virtual void ClearMasterFilter() {
			// No event is raised here, so an override that should signal MasterFilterCleared must
			// raise it itself.
			ItemState.MasterFilterValues.Clear();
			// A new empty RangeFilterState replaces the old one rather than resetting it.
			ItemState.RangeFilterState = new RangeFilterState();
		}
		public virtual void DrillUp() {
		}
		public virtual void DrillDown(AxisPointTuple tuple) {
		}
		public virtual void SetMasterFilter(IList<AxisPointTuple> tuples) {
		}
		public virtual void SelectElement(string elementName) {
		}
		public virtual void MultiSelect() {
		}
		public virtual void OnDataLoaded(MultiDimensionalData mDData) {
		}
		/// <summary>
		/// The base getters return a new empty list on every call.
		/// </summary>
		public virtual IList<DimensionFilterValues> GetMasterFilterValues() {
			return new List<DimensionFilterValues>();
		}
		public virtual List<AxisPointTuple> GetCurrentMasterFilterValues() {
			return new List<AxisPointTuple>();
		}
		public virtual Dictionary<string, IList> GetDrillDownState() {
			return new Dictionary<string, IList>();
		}
		public virtual void Assign(InteractivityControllerBase controller) {
		}
		/// <summary>
		/// The drill-down path for the caption, for example " - 2015 - Q1"; empty at the top level.
		/// </summary>
		public string GetDrillDownText() {
			// One format is used for every level; override GetDrillDownValueFormat to format drill
			// values differently.
			ValueFormatViewModel format = GetDrillDownValueFormat();
			// Values are appended in the state's list order, outermost level first.
			return string.Concat(ItemState.DrillDownValues.Select(value => " - " + format.Format(value)));
		}
		protected virtual ValueFormatViewModel GetDrillDownValueFormat() {
			// Default format used when a subclass supplies none.
			return new ValueFormatViewModel();
		}
		protected void RaiseDrillDownPerformed(DrillDownPerformedEventArgs e) {
			// Handlers receive this controller as the sender.
			if(DrillDownPerformed != null)
				DrillDownPerformed(this, e);
		}
		protected void RaiseMasterFilterSet() {
			if(MasterFilterSet != null)
				MasterFilterSet(this, EventArgs.Empty);
		}
		protected void RaiseMasterFilterCleared() {
			if(MasterFilterCleared != null)
				MasterFilterCleared(this, EventArgs.Empty);
		}
	}
}
