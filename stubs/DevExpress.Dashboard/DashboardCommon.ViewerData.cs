// Stand-in for the outside dashboard library's multidimensional data (DevExpress.DashboardCommon
// .ViewerData), written from the calls that 001_DevExpressDashboardWpf makes: each axis is a tree of
// axis points under a root, one level per dimension.
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.DashboardCommon.ViewerData {
	public class DimensionDescriptor {
		public DimensionDescriptor(string id, string name) {
			ID = id;
			Name = name;
		}
		public string ID { get; private set; }
		public string Name { get; private set; }
	}
	public class DimensionDescriptorCollection : List<DimensionDescriptor> {
	}
	public class AxisPoint {
		readonly List<AxisPoint> childItems = new List<AxisPoint>();
		internal AxisPoint(string axisName, DimensionDescriptor dimension, object uniqueValue, AxisPoint parent) {
			AxisName = axisName;
			Dimension = dimension;
			UniqueValue = uniqueValue;
			Parent = parent;
		}
		public string AxisName { get; private set; }
		/// <summary>
		/// Null for the root of an axis.
		/// </summary>
		public DimensionDescriptor Dimension { get; private set; }
		public object UniqueValue { get; private set; }
		public AxisPoint Parent { get; private set; }
		public IList<AxisPoint> ChildItems { get { return childItems; } }
		/// <summary>
		/// The points from the first level below the root down to this one.
		/// </summary>
		public IList<AxisPoint> RootPath {
			get {
				List<AxisPoint> path = new List<AxisPoint>();
				for(AxisPoint point = this; point.Parent != null; point = point.Parent)
					path.Insert(0, point);
				return path;
			}
		}
		internal AxisPoint GetChild(object uniqueValue) {
			return childItems.FirstOrDefault(child => Equals(child.UniqueValue, uniqueValue));
		}
	}
	/// <summary>
	/// One axis point per axis; two tuples are equal when their points have the same axes and
	/// paths, also across two loads of the data.
	/// </summary>
	public class AxisPointTuple {
		readonly IList<AxisPoint> axisPoints;
		public AxisPointTuple(IList<AxisPoint> axisPoints) {
			this.axisPoints = axisPoints;
		}
		public IList<AxisPoint> AxisPoints { get { return axisPoints; } }
		public IList<string> AvailableAxisNames { get { return axisPoints.Select(point => point.AxisName).ToList(); } }
		public AxisPoint GetAxisPoint(string axisName) {
			return axisPoints.FirstOrDefault(point => point.AxisName == axisName);
		}
		public override bool Equals(object obj) {
			AxisPointTuple tuple = obj as AxisPointTuple;
			return tuple != null && tuple.axisPoints.Count == axisPoints.Count && axisPoints.All(point => tuple.axisPoints.Any(other => SamePoint(point, other)));
		}
		static bool SamePoint(AxisPoint point, AxisPoint other) {
			return point.AxisName == other.AxisName && point.RootPath.Select(p => p.UniqueValue).SequenceEqual(other.RootPath.Select(p => p.UniqueValue));
		}
		public override int GetHashCode() {
			return axisPoints.Count;
		}
	}
	public class DataAxis {
		internal DataAxis(string name, DimensionDescriptorCollection dimensions) {
			Name = name;
			Dimensions = dimensions;
			Root = new AxisPoint(name, null, null, null);
		}
		public string Name { get; private set; }
		public DimensionDescriptorCollection Dimensions { get; private set; }
		public AxisPoint Root { get; private set; }
	}
	/// <summary>
	/// Answers from the axis points it holds. AddAxis and AddPath fill it as the data engine would.
	/// </summary>
	public class MultiDimensionalData {
		readonly Dictionary<string, DataAxis> axes = new Dictionary<string, DataAxis>();
		public DataAxis AddAxis(string axisName, params DimensionDescriptor[] dimensions) {
			DimensionDescriptorCollection collection = new DimensionDescriptorCollection();
			collection.AddRange(dimensions);
			return axes[axisName] = new DataAxis(axisName, collection);
		}
		/// <summary>
		/// Adds the points for the given values, one per dimension from the outermost, and returns
		/// the deepest.
		/// </summary>
		public AxisPoint AddPath(string axisName, params object[] uniqueValues) {
			DataAxis axis = axes[axisName];
			AxisPoint point = axis.Root;
			for(int i = 0; i < uniqueValues.Length; i++) {
				AxisPoint child = point.GetChild(uniqueValues[i]);
				if(child == null) {
					child = new AxisPoint(axisName, axis.Dimensions[i], uniqueValues[i], point);
					point.ChildItems.Add(child);
				}
				point = child;
			}
			return point;
		}
		internal AxisPoint FirstAxisRoot { get { return axes.Values.Select(axis => axis.Root).FirstOrDefault(); } }
		public bool IsEmpty { get { return axes.Values.All(axis => axis.Root.ChildItems.Count == 0); } }
		public DataAxis GetAxis(string axisName) {
			return axes[axisName];
		}
		public DimensionDescriptorCollection GetDimensions(string axisName) {
			return axes[axisName].Dimensions;
		}
		public AxisPoint GetAxisRoot(string axisName) {
			return axes[axisName].Root;
		}
		/// <summary>
		/// All points of the dimension, axis by axis, in the order they were added.
		/// </summary>
		public IList<AxisPoint> GetAxisPointsByDimensionId(string dimensionId) {
			List<AxisPoint> result = new List<AxisPoint>();
			foreach(DataAxis axis in axes.Values)
				Collect(axis.Root, dimensionId, result);
			return result;
		}
		static void Collect(AxisPoint point, string dimensionId, List<AxisPoint> result) {
			foreach(AxisPoint child in point.ChildItems) {
				if(child.Dimension.ID == dimensionId)
					result.Add(child);
				Collect(child, dimensionId, result);
			}
		}
		/// <summary>
		/// Follows the values down from the root; null when a value is not there.
		/// </summary>
		public AxisPoint GetAxisPointByUniqueValues(string axisName, object[] uniqueValues) {
			AxisPoint point = axes[axisName].Root;
			foreach(object value in uniqueValues) {
				point = point.GetChild(value);
				if(point == null)
					return null;
			}
			return point;
		}
		public AxisPointTuple CreateTuple(IList<AxisPoint> axisPoints) {
			return new AxisPointTuple(axisPoints);
		}
	}
}
