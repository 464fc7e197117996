// Stand-in for the outside dashboard library (DevExpress.DashboardCommon), written from the calls
// that 001_DevExpressDashboardWpf makes: the dashboard, its items and their interactivity options,
// item and dashboard states, parameters, and the viewer's event arguments.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.ViewModel;

namespace DevExpress.DashboardCommon {
	public class Dashboard {
		readonly DashboardItemCollection items = new DashboardItemCollection();
		readonly List<DashboardParameter> parameters = new List<DashboardParameter>();
		public string Title { get; set; }
		public DashboardItemCollection Items { get { return items; } }
		public IList<DashboardParameter> Parameters { get { return parameters; } }
		public DashboardTitleViewModel CreateTitleViewModel() {
			return new DashboardTitleViewModel { Text = Title };
		}
	}
	/// <summary>
	/// The dashboard's items in order; the string indexer gives null for an unknown name.
	/// </summary>
	public class DashboardItemCollection : List<DashboardItem> {
		public DashboardItem this[string componentName] {
			get { return this.FirstOrDefault(item => item.ComponentName == componentName); }
		}
	}
	public enum DashboardItemType { Group, Text, Image, BoundImage, Grid, Chart, ScatterChart, ComboBox, ListBox, TreeView, RangeFilter, Treemap, Card, Gauge, Pivot, Map, Pie, Custom }
	public abstract class DashboardItem {
		public string ComponentName { get; set; }
		public string Name { get; set; }
		public bool ShowCaption { get; set; } = true;
		public DashboardItemGroup Group { get; set; }
		public string GroupName { get { return Group != null ? Group.ComponentName : null; } }
		public DashboardItemViewModel CreateViewModel() {
			return new DashboardItemViewModel { Caption = Name ?? ComponentName, ShowCaption = ShowCaption };
		}
	}
	public class DashboardItemGroup : DashboardItem {
		public DashboardItemGroupInteractivityOptions InteractivityOptions { get; } = new DashboardItemGroupInteractivityOptions();
	}
	public class FilterableDashboardItemInteractivityOptions {
		public bool IgnoreMasterFilters { get; set; }
	}
	public class DashboardItemGroupInteractivityOptions : FilterableDashboardItemInteractivityOptions {
		public bool IsMasterFilter { get; set; }
	}
	public class DashboardItemInteractivityOptions : FilterableDashboardItemInteractivityOptions {
		public DashboardItemMasterFilterMode MasterFilterMode { get; set; }
		public bool IsDrillDownEnabled { get; set; }
	}
	/// <summary>
	/// Disabled is another name for None: a grid with no master filtering is one whose filtering
	/// is disabled.
	/// </summary>
	public enum DashboardItemMasterFilterMode { None, Single, Multiple, Disabled = None }
	public class DrillDownParametersEventArgs : EventArgs {
		public IDrillDownController Parameters { get; set; }
	}
	public class DrillDownControllerEventArgs : EventArgs {
		public IDrillDownController Controller { get; set; }
	}
	/// <summary>
	/// An item bound to data. Its selection dimensions are the ones its interactivity works on,
	/// outermost first.
	/// </summary>
	public class DataDashboardItem : DashboardItem {
		public FilterableDashboardItemInteractivityOptions InteractivityOptionsBase { get; set; } = new DashboardItemInteractivityOptions();
		public IList<Dimension> SelectionDimensionList { get; } = new List<Dimension>();
		public IElementContainer ElementContainer { get; set; }
		DashboardItemInteractivityOptions Options { get { return InteractivityOptionsBase as DashboardItemInteractivityOptions; } }
		public DashboardItemMasterFilterMode MasterFilterMode { get { return Options != null ? Options.MasterFilterMode : DashboardItemMasterFilterMode.None; } }
		public bool IsDrillDownEnabled { get { return Options != null && Options.IsDrillDownEnabled; } }
		public event EventHandler<DrillDownParametersEventArgs> RequestDrillDownParameters;
		public event EventHandler<DrillDownControllerEventArgs> RequestDrillDownController;
	}
	public class FilterElementDashboardItem : DataDashboardItem {
		public FilterElementDashboardItem() {
			InteractivityOptionsBase = new FilterableDashboardItemInteractivityOptions();
		}
	}
	/// <summary>
	/// A named period with fixed bounds; GetRangePeriodSelection keeps it within the data range.
	/// </summary>
	public class DateTimePeriod {
		public string Name { get; set; }
		public object Start { get; set; }
		public object End { get; set; }
	}
	public class RangeFilterDashboardItem : DataDashboardItem {
		public RangeFilterDashboardItem() {
			InteractivityOptionsBase = new FilterableDashboardItemInteractivityOptions();
		}
		public Dimension Argument { get; set; }
		public IList<DateTimePeriod> DateTimePeriods { get; } = new List<DateTimePeriod>();
		public string DefaultDateTimePeriodName { get; set; }
	}
	public class DataItem {
		public string UniqueId { get; set; }
		public string DisplayName { get; set; }
		public string FormatString { get; set; }
		public ValueFormatViewModel CreateValueFormatViewModel() {
			return new ValueFormatViewModel { FormatString = FormatString };
		}
	}
	public class Dimension : DataItem {
	}

	public class DashboardItemState {
		public DashboardItemState(string itemName) {
			ItemName = itemName;
		}
		public string ItemName { get; private set; }
		public List<object[]> MasterFilterValues { get; set; } = new List<object[]>();
		public List<object> DrillDownValues { get; set; } = new List<object>();
		public int SelectedLayerIndex { get; set; }
		public RangeFilterState RangeFilterState { get; set; } = new RangeFilterState();
	}
	public class RangeFilterState {
		public string PeriodName { get; set; }
		public RangeFilterSelection Selection { get; set; } = new RangeFilterSelection();
		/// <summary>
		/// Empty means no period and no bounds: the whole range applies.
		/// </summary>
		public bool IsEmpty { get { return string.IsNullOrEmpty(PeriodName) && Selection.Minimum == null && Selection.Maximum == null; } }
	}
	public class RangeFilterSelection {
		public RangeFilterSelection() {
		}
		public RangeFilterSelection(object minimum, object maximum) {
			Minimum = minimum;
			Maximum = maximum;
		}
		public object Minimum { get; set; }
		public object Maximum { get; set; }
	}
	public class DashboardState {
		public List<DashboardItemState> Items { get; } = new List<DashboardItemState>();
		public List<DashboardParameterState> Parameters { get; } = new List<DashboardParameterState>();
	}
	public class DashboardParameter {
		public string Name { get; set; }
		public string Description { get; set; }
		public object Value { get; set; }
		public Type Type { get; set; }
		public object LookUpSettings { get; set; }
	}
	public class DashboardParameterState {
		public DashboardParameterState(string name, object value, Type type) {
			Name = name;
			Value = value;
			Type = type;
		}
		public string Name { get; private set; }
		public object Value { get; private set; }
		public Type Type { get; private set; }
	}
	/// <summary>
	/// Look-up values that the data service loads from a data source when they are asked for.
	/// </summary>
	public class DynamicListLookUpSettings {
	}

	/// <summary>
	/// A table of values: named columns and rows of values in column order.
	/// </summary>
	public class DashboardDataSet {
		readonly DashboardDataSetInternal data;
		public DashboardDataSet(DashboardDataSetInternal data) {
			this.data = data;
		}
		public IList<string> ColumnNames { get { return data.ColumnNames; } }
		public int RowCount { get { return data.Rows.Count; } }
		public object GetValue(int rowIndex, string columnName) {
			return data.Rows[rowIndex][data.ColumnNames.IndexOf(columnName)];
		}
	}
	public class DashboardUnderlyingDataSet {
		public IList<string> ColumnNames { get; } = new List<string>();
		public IList<object[]> Rows { get; } = new List<object[]>();
	}
	public class DrillActionEventArgs : EventArgs {
		public DrillActionEventArgs(string dashboardItemName, int drillDownLevel, DashboardDataSet values) {
			DashboardItemName = dashboardItemName;
			DrillDownLevel = drillDownLevel;
			Values = values;
		}
		public string DashboardItemName { get; private set; }
		public int DrillDownLevel { get; private set; }
		public DashboardDataSet Values { get; private set; }
	}
	public class MasterFilterSetEventArgs : EventArgs {
		public MasterFilterSetEventArgs(string dashboardItemName, DashboardDataSet selectedValues, RangeFilterSelection selectedRange) {
			DashboardItemName = dashboardItemName;
			SelectedValues = selectedValues;
			SelectedRange = selectedRange;
		}
		public string DashboardItemName { get; private set; }
		public DashboardDataSet SelectedValues { get; private set; }
		public RangeFilterSelection SelectedRange { get; private set; }
	}
	public class MasterFilterClearedEventArgs : EventArgs {
		public MasterFilterClearedEventArgs(string dashboardItemName) {
			DashboardItemName = dashboardItemName;
		}
		public string DashboardItemName { get; private set; }
	}
	public delegate void DrillActionEventHandler(object sender, DrillActionEventArgs e);
	public delegate void MasterFilterSetEventHandler(object sender, MasterFilterSetEventArgs e);
	public delegate void MasterFilterClearedEventHandler(object sender, MasterFilterClearedEventArgs e);
	public class ExcelDataSourceBeforeFillEventArgs : EventArgs {
	}
}
