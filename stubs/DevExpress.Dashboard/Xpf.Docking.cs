// Stand-in for the outside WPF docking library's layout items (DevExpress.Xpf.Docking), written
// from the calls that 001_DevExpressDashboardWpf makes. Their sizes and orientation are WPF types,
// so these, unlike the rest of the stand-ins, load only where WPF is present.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Docking {
	public class BaseLayoutItem {
		public string Name { get; set; }
		public LayoutGroup Parent { get; internal set; }
		public GridLength ItemWidth { get; set; } = new GridLength(1, GridUnitType.Star);
		public GridLength ItemHeight { get; set; } = new GridLength(1, GridUnitType.Star);
	}
	/// <summary>
	/// Lays its items out side by side along its orientation; an item added becomes its child.
	/// </summary>
	public class LayoutGroup : BaseLayoutItem {
		public LayoutGroup() {
			Items = new LayoutItemCollection(this);
		}
		public Orientation Orientation { get; set; }
		public LayoutItemCollection Items { get; private set; }
	}
	public class LayoutItemCollection : Collection<BaseLayoutItem> {
		readonly LayoutGroup owner;
		internal LayoutItemCollection(LayoutGroup owner) {
			this.owner = owner;
		}
		protected override void InsertItem(int index, BaseLayoutItem item) {
			item.Parent = owner;
			base.InsertItem(index, item);
		}
	}
}
