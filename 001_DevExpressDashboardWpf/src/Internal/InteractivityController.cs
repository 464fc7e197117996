/*
 * Connects a data dashboard item's interactivity to the base controller by choosing one behavior
 * object at construction and forwarding state queries and user actions to it. The behavior is
 * chosen from the item's master filter mode, whether drill-down is enabled, and whether the item
 * has any selection dimensions. Events flow back from the behavior: a drill-down calls
 * SetDrillDownState, and a master filter change raises the controller's master-filter-set
 * notification. ClearMasterFilter is the one action here that raises a notification itself after
 * delegating.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DataAccess.Native;

namespace DevExpress.DashboardWpf.Internal {
	public class InteractivityController : ItemInteractivityController {
		readonly InteractivityBehavior interactivityBehavior;
		public InteractivityBehavior InteractivityBehavior { get { return interactivityBehavior; } }

		public override DashboardItemState ItemState { get { return interactivityBehavior.ItemState; } }
		public override bool IsMultiSelectButtonVisible { get { return interactivityBehavior.IsMultiSelectButtonVisible; } }
		public override bool IsClearMasterFilterButtonVisible { get { return interactivityBehavior.IsClearMasterFilterButtonVisible; } }
		public override bool IsDrillUpButtonVisible { get { return interactivityBehavior.IsDrillUpButtonVisible; } }
		public override bool IsSelectElementButtonVisible { get { return interactivityBehavior.IsSelectElementButtonVisible; } }
		public override bool IsMultiSelectButtonEnabled { get { return interactivityBehavior.IsMultiSelectButtonEnabled; } }
		public override bool IsClearMasterFilterButtonEnabled { get { return interactivityBehavior.IsClearMasterFilterButtonEnabled; } }
		public override bool IsDrillUpButtonEnabled { get { return interactivityBehavior.IsDrillUpButtonEnabled; } }
		public override bool IsInteractivityEnabled { get { return interactivityBehavior.IsInteractivityEnabled; } }
		/// <summary>
		/// Drill-down is offered only when the behavior shows the drill-up button, as the
		/// drill-down variants do, and the behavior also reports that it can drill down at its
		/// current state.
		/// </summary>
		public override bool CanPerformDrillDown { get { return IsDrillUpButtonVisible && interactivityBehavior.CanDrillDown(); } }
		public override bool CanSetMasterFilter { get { return interactivityBehavior.IsSetMasterFilterEnabled; } }

		public InteractivityController(string[] targetAxis, IInteractivityClient interactivityClient, DataDashboardItem dataDashboardItem)
			: base(targetAxis, dataDashboardItem) {
			// The behavior must exist before the handlers below are attached, and every forwarding
			// member relies on this field being set here.
			interactivityBehavior = CreateInteractivityBehavior(dataDashboardItem.MasterFilterMode, dataDashboardItem.IsDrillDownEnabled, interactivityClient, dataDashboardItem.ComponentName, dataDashboardItem.SelectionDimensionList, targetAxis, dataDashboardItem.ElementContainer);
			// Drill-downs performed inside the behavior update the base controller's drill-down
			// state, so the base class follows the user's double-clicks.
			interactivityBehavior.DrillDownPerformed += (s, e) => SetDrillDownState(e);
			interactivityBehavior.MasterFilterSet += (s, e) => RaiseMasterFilterSet();
		}

		/// <summary>
		/// An item with zero selection dimensions always gets NonInteractivityBehavior, whatever
		/// its mode. Otherwise, for example, Multiple mode with drill-down on gives
		/// MultipleMasterFilterDrillDownInteractivityBehavior, and any mode other than Single or
		/// Multiple gives a drill-down-only or non-interactive behavior.
		/// </summary>
		InteractivityBehavior CreateInteractivityBehavior(DashboardItemMasterFilterMode masterFilterMode, bool isDrillDownEnabled, IInteractivityClient interactivityClient, string itemName, IList<Dimension> interactivityDimensions, string[] targetAxis, IElementContainer elementContainer) {
			if(interactivityDimensions.Count == 0)
				return new NonInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer);
			switch(masterFilterMode) {
				case DashboardItemMasterFilterMode.Single:
					// The cast to InteractivityBehavior gives the conditional operator's two
					// branches a common type.
					return isDrillDownEnabled ? new SingleMasterFilterDrillDownInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) : (InteractivityBehavior)new SingleMasterFilterInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer);
				case DashboardItemMasterFilterMode.Multiple:
					return isDrillDownEnabled ? new MultipleMasterFilterDrillDownInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) : (InteractivityBehavior)new MultipleMasterFilterInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer);
				default:
					return isDrillDownEnabled ? new DrillDownInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer) : (InteractivityBehavior)new NonInteractivityBehavior(interactivityClient, itemName, interactivityDimensions, targetAxis, elementContainer);
			}
		}
		public override void ProcessMouseClick(IList<AxisPointTuple> axisPointTuples) {
			interactivityBehavior.ProcessMouseClick(axisPointTuples);
		}
		public override void ProcessMouseDoubleClick(AxisPointTuple axisPointTuple) {
			interactivityBehavior.ProcessMouseDoubleClick(axisPointTuple);
		}
		/// <summary>
		/// The behavior clears its values first, so listeners notified by RaiseMasterFilterCleared
		/// see the cleared state.
		/// </summary>
		public override void ClearMasterFilter() {
			interactivityBehavior.ClearMasterFilter();
			RaiseMasterFilterCleared();
		}
		public override List<AxisPointTuple> GetCurrentMasterFilterValues() {
			return interactivityBehavior.MasterFilterValues;
		}
		public override void DrillUp() {
			interactivityBehavior.DrillUp();
		}
		public override void DrillDown(AxisPointTuple tuple) {
			interactivityBehavior.DrillDown(tuple);
		}
		public override void SetMasterFilter(IList<AxisPointTuple> tuples) {
			interactivityBehavior.SetMasterFilter(tuples);
		}
		public override void SelectElement(string elementName) {
			interactivityBehavior.SelectElement(elementName);
		}
		public override void MultiSelect() {
			interactivityBehavior.MultiSelect();
		}
		public override void OnDataLoaded(MultiDimensionalData mDData) {
			interactivityBehavior.OnDataLoaded(mDData);
		}
		public override IList<DimensionFilterValues> GetMasterFilterValues() {
			return interactivityBehavior.GetMasterFilterValues();
		}
		/// <summary>
		/// The base state is copied before the behavior's state. The cast requires controller to be
		/// an InteractivityController and throws InvalidCastException for any other controller
		/// type.
		/// </summary>
		public override void Assign(InteractivityControllerBase controller) {
			base.Assign(controller);
			interactivityBehavior.Assign(((InteractivityController)controller).interactivityBehavior);
		}
		protected override ValueFormatViewModel GetDrillDownValueFormat() {
			return interactivityBehavior.GetDrillDownValueFormat();
		}
	}
}
