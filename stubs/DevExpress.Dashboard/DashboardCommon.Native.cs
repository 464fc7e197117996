// Stand-in for the outside dashboard library's helpers and service contracts (DevExpress
// .DashboardCommon.Native, .Native.DashboardRestfulService, .Server, .Viewer), written from the calls
// that 001_DevExpressDashboardWpf makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.ViewerData;

namespace DevExpress.DashboardCommon.Native {
	public interface IElementContainer {
		IList<string> ElementNames { get; }
		int SelectedElementIndex { get; }
		bool ElementSelectionEnabled { get; }
	}
	public interface IDrillDownController {
		IList<object> DrillDownUniqueValues { get; }
		void SetDrillDownState(DashboardItemStateInternal state);
	}
	public class DashboardItemStateInternal {
		public List<object> DrillDownState { get; set; }
	}
	/// <summary>
	/// The rows behind a DashboardDataSet.
	/// </summary>
	public class DashboardDataSetInternal {
		public DashboardDataSetInternal() : this(new List<string>()) {
		}
		public DashboardDataSetInternal(IList<string> columnNames) {
			ColumnNames = columnNames;
			Rows = new List<IList<object>>();
		}
		public DashboardDataSetInternal(IList<string> columnNames, IList<object> row) : this(columnNames) {
			AddRow(row);
		}
		public IList<string> ColumnNames { get; private set; }
		public IList<IList<object>> Rows { get; private set; }
		public void AddRow(IList<object> row) {
			Rows.Add(row);
		}
	}
	public static class DashboardExportModelConfigurator {
		/// <summary>
		/// The items whose master filter or drill-down applies to the given item: those that act
		/// as masters and reach it by the group rules (a group that is a master filter reaches
		/// beyond itself; items and groups that ignore master filters are not reached).
		/// </summary>
		public static IEnumerable<string> GetMasterFilterItems(Dashboard dashboard, string itemName) {
			DataDashboardItem item = dashboard.Items[itemName] as DataDashboardItem;
			if(item == null)
				return new string[0];
			return dashboard.Items.OfType<DataDashboardItem>().Where(master => master != item && IsMaster(master) && Affects(master, item)).Select(master => master.ComponentName).ToList();
		}
		static bool IsMaster(DataDashboardItem item) {
			return item is FilterElementDashboardItem || item is RangeFilterDashboardItem || item.IsDrillDownEnabled || item.MasterFilterMode != DashboardItemMasterFilterMode.None;
		}
		static bool Affects(DataDashboardItem master, DataDashboardItem item) {
			bool ignores = item.InteractivityOptionsBase.IgnoreMasterFilters;
			if(master.Group == null)
				return !ignores && (item.Group == null || !item.Group.InteractivityOptions.IgnoreMasterFilters);
			if(!master.Group.InteractivityOptions.IsMasterFilter)
				return item.Group == master.Group;
			return !ignores && (item.Group == null || item.Group == master.Group) || item.Group != null && item.Group != master.Group && !item.Group.InteractivityOptions.IgnoreMasterFilters;
		}
		/// <summary>
		/// The bounds of the named period kept within the data range, or null for an unknown name.
		/// </summary>
		public static object[] GetRangePeriodSelection(RangeFilterDashboardItem range, string periodName, object[] dataRange) {
			DateTimePeriod period = range.DateTimePeriods.FirstOrDefault(p => p.Name == periodName);
			if(period == null)
				return null;
			Comparer comparer = Comparer.Default;
			object start = dataRange[0] != null && comparer.Compare(period.Start, dataRange[0]) < 0 ? dataRange[0] : period.Start;
			object end = dataRange[1] != null && comparer.Compare(period.End, dataRange[1]) > 0 ? dataRange[1] : period.End;
			return new object[] { start, end };
		}
	}
	public static class XmlHelper {
		public static void CheckStream(Stream stream) {
			if(stream == null)
				throw new ArgumentNullException("stream");
		}
		public static void SaveXmlToStream(Stream stream, XDocument document) {
			document.Save(stream);
		}
		/// <summary>
		/// The element of that name at or below the root, or null.
		/// </summary>
		public static XElement LoadXmlFromStream(Stream stream, string elementName) {
			XElement root = XDocument.Load(stream).Root;
			return root.Name == elementName ? root : root.Descendants(elementName).FirstOrDefault();
		}
	}
	public static class DataUtils {
		/// <summary>
		/// Puts the axis's drill-down path in front of the values.
		/// </summary>
		public static IList<object> GetFullValue(string axisName, IList values, Dictionary<string, IList> drillDownState) {
			List<object> result = new List<object>();
			IList drillDownValues;
			if(drillDownState != null && drillDownState.TryGetValue(axisName, out drillDownValues))
				result.AddRange(drillDownValues.Cast<object>());
			result.AddRange(values.Cast<object>());
			return result;
		}
	}
	public static class ClusterExtensions {
		/// <summary>
		/// One selection row (latitude, longitude) per point.
		/// </summary>
		public static IEnumerable<IEnumerable<object>> AsSelectionRows(this IList<ClusterPoint> points) {
			return points.Select(point => new object[] { point.Latitude, point.Longitude });
		}
	}
}
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
	using DevExpress.DashboardCommon.Layout;
	using DevExpress.DashboardCommon.ViewModel;
	using DevExpress.XtraPrinting;

	/// <summary>
	/// The dashboard service the viewer asks for layout, item models, data and exports.
	/// </summary>
	public interface IXPFService {
		Dashboard Dashboard { get; }
		IDashboardLayoutNode GetLayout();
		XpfItemModel GetItemModel(string itemName);
		DashboardItemDataInfo GetItemData(XpfItemState state);
		IEnumerable<ParameterValueViewModel> GetLookUpValues(DynamicListLookUpSettings settings);
		IPrintable GetPrintableComponent(string itemName, DashboardState state);
		void PerformExport(Stream stream, string itemName, DashboardExportFormat format, DashboardExportMode exportMode, IDashboardExportOptions options, DashboardItemState[] itemStates, int width, int height);
		DashboardUnderlyingDataSet GetUnderlyingData(XpfItemState state, IList columnValues, IList rowValues, IList columnNames);
	}
	public class XpfItemModel {
		public DashboardItem DashboardItem { get; set; }
		/// <summary>
		/// The kind of item in capitals, for example "GRID".
		/// </summary>
		public string ItemType { get; set; }
	}
	public enum XpfItemDataUpdateType { Select }
	public class XpfItemState {
		public XpfItemState(string itemName, DashboardItemState itemState, List<DashboardItemState> masterItemStates, XpfItemDataUpdateType updateType) {
			ItemName = itemName;
			ItemState = itemState;
			MasterItemStates = masterItemStates;
			UpdateType = updateType;
		}
		public string ItemName { get; private set; }
		public DashboardItemState ItemState { get; private set; }
		public List<DashboardItemState> MasterItemStates { get; private set; }
		public XpfItemDataUpdateType UpdateType { get; private set; }
	}
	public class DashboardItemDataInfo {
		public MultiDimensionalData MDData { get; set; }
		public DashboardItemViewModel ViewModel { get; set; }
		public IList<ClusterDto> ClustersContent { get; set; }
	}
	public class ClusterPoint {
		public double Latitude { get; set; }
		public double Longitude { get; set; }
	}
	/// <summary>
	/// A map cluster: its centre and the points it stands for.
	/// </summary>
	public class ClusterDto {
		public ClusterPoint Cluster { get; set; }
		public IList<ClusterPoint> Points { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Server {
	using DevExpress.DashboardCommon.Native;

	public interface IInteractivitySession {
		IDrillDownController DrillDownController { get; }
	}
	public static class InteractivityManager {
		public static IInteractivitySession CreateSession(DataDashboardItem item) {
			return new InteractivitySession();
		}
		class InteractivitySession : IInteractivitySession, IDrillDownController {
			IList<object> drillDownValues = new List<object>();
			public IDrillDownController DrillDownController { get { return this; } }
			public IList<object> DrillDownUniqueValues { get { return drillDownValues; } }
			public void SetDrillDownState(DashboardItemStateInternal state) {
				drillDownValues = state.DrillDownState;
			}
		}
	}
}
namespace DevExpress.DashboardCommon.Viewer {
	public class RangeClientScaleData {
		public object StartValue { get; set; }
		public object EndValue { get; set; }
	}
	public static class RangeFilterDataHelper {
		/// <summary>
		/// The smallest and largest argument values: those of the deepest points of the first axis.
		/// </summary>
		public static RangeClientScaleData CreateScaleData(MultiDimensionalData data) {
			List<object> values = new List<object>();
			AxisPoint root = data.FirstAxisRoot;
			if(root != null)
				CollectLeaves(root, values);
			values.Sort(Comparer<object>.Default);
			return new RangeClientScaleData { StartValue = values.FirstOrDefault(), EndValue = values.LastOrDefault() };
		}
		static void CollectLeaves(AxisPoint point, List<object> values) {
			foreach(AxisPoint child in point.ChildItems) {
				if(child.ChildItems.Count == 0)
					values.Add(child.UniqueValue);
				else
					CollectLeaves(child, values);
			}
		}
	}
}
