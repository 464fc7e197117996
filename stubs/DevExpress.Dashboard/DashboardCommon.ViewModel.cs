// Stand-in for the outside dashboard library's view models, layout, filter printing and
// localization (DevExpress.DashboardCommon .ViewModel, .Layout, .Printing, .Service, .Localization),
// written from the calls that 001_DevExpressDashboardWpf makes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.DashboardCommon.ViewModel {
	public class ValueFormatViewModel {
		public string FormatString { get; set; }
		public string Format(object value) {
			if(value == null)
				return string.Empty;
			IFormattable formattable = value as IFormattable;
			return formattable != null && !string.IsNullOrEmpty(FormatString) ? formattable.ToString(FormatString, CultureInfo.CurrentCulture) : value.ToString();
		}
	}
	public class DashboardItemViewModel {
		public string Caption { get; set; }
		public bool ShowCaption { get; set; }
	}
	public class DashboardTitleViewModel {
		public string Text { get; set; }
	}
	public class ParameterValueViewModel {
		public object Value { get; set; }
		public string DisplayText { get; set; }
	}
	public class DashboardParameterViewModel {
		public DashboardParameterViewModel(DashboardParameter parameter, IEnumerable<ParameterValueViewModel> values) {
			Name = parameter.Name;
			Description = parameter.Description;
			DefaultValue = parameter.Value;
			Values = values;
		}
		public string Name { get; private set; }
		public string Description { get; private set; }
		public object DefaultValue { get; private set; }
		public IEnumerable<ParameterValueViewModel> Values { get; private set; }
	}
}
namespace DevExpress.DashboardCommon.Service {
	using DevExpress.DashboardCommon.ViewModel;

	public enum MasterFilterValueType { Value, Range }
	/// <summary>
	/// A filter value with its format; ToString gives the text shown, a range as "left - right".
	/// </summary>
	public class FormattableValue {
		public ValueFormatViewModel Format { get; set; }
		public MasterFilterValueType Type { get; set; }
		public object Value { get; set; }
		public object RangeLeft { get; set; }
		public object RangeRight { get; set; }
		public override string ToString() {
			ValueFormatViewModel format = Format ?? new ValueFormatViewModel();
			return Type == MasterFilterValueType.Range ? format.Format(RangeLeft) + " - " + format.Format(RangeRight) : format.Format(Value);
		}
	}
}
namespace DevExpress.DashboardCommon.Printing {
	using DevExpress.DashboardCommon.Service;

	/// <summary>
	/// The filter values of one dimension, as shown with an exported item.
	/// </summary>
	public class DimensionFilterValues {
		public string Name { get; set; }
		public bool Truncated { get; set; }
		public List<FormattableValue> Values { get; set; }
	}
}
namespace DevExpress.DashboardCommon.Layout {
	public interface IDashboardLayoutNode {
		string DashboardItemName { get; }
		bool IsGroup { get; }
		IEnumerable<IDashboardLayoutNode> ChildNodes { get; }
	}
	public enum DashboardPaneType { Group, Document }
	public enum DashboardLayoutGroupOrientation { Horizontal, Vertical }
	/// <summary>
	/// A node of the layout tree: a group of panes or a document pane showing one item. Size is
	/// the share of its parent along the parent's orientation.
	/// </summary>
	public class DashboardPane : IDashboardLayoutNode {
		public DashboardPaneType Type { get; set; }
		public string Name { get; set; }
		public List<DashboardPane> Panes { get; set; } = new List<DashboardPane>();
		public DashboardLayoutGroupOrientation Orientation { get; set; }
		public double Size { get; set; } = 1;
		string IDashboardLayoutNode.DashboardItemName { get { return Name; } }
		bool IDashboardLayoutNode.IsGroup { get { return Type == DashboardPaneType.Group; } }
		IEnumerable<IDashboardLayoutNode> IDashboardLayoutNode.ChildNodes { get { return Panes; } }
	}
	public class DashboardPaneFactory {
		public DashboardPane CreatePane() {
			return new DashboardPane();
		}
	}
	public static class DashboardLayoutSerializer {
		public static XElement SaveLayoutToXml(DashboardPane pane) {
			return new XElement("LayoutTree", SavePane(pane));
		}
		static XElement SavePane(DashboardPane pane) {
			XElement element = new XElement("Pane", new XAttribute("Type", pane.Type), new XAttribute("Orientation", pane.Orientation), new XAttribute("Size", pane.Size.ToString(CultureInfo.InvariantCulture)));
			if(pane.Name != null)
				element.Add(new XAttribute("Name", pane.Name));
			foreach(DashboardPane child in pane.Panes)
				element.Add(SavePane(child));
			return element;
		}
		public static object LoadLayoutFromXml(XElement element, DashboardPaneFactory factory) {
			XElement paneElement = element == null ? null : element.Element("Pane");
			return paneElement == null ? null : LoadPane(paneElement, factory);
		}
		static DashboardPane LoadPane(XElement element, DashboardPaneFactory factory) {
			DashboardPane pane = factory.CreatePane();
			pane.Type = (DashboardPaneType)Enum.Parse(typeof(DashboardPaneType), (string)element.Attribute("Type"));
			pane.Orientation = (DashboardLayoutGroupOrientation)Enum.Parse(typeof(DashboardLayoutGroupOrientation), (string)element.Attribute("Orientation"));
			pane.Size = double.Parse((string)element.Attribute("Size"), CultureInfo.InvariantCulture);
			pane.Name = (string)element.Attribute("Name");
			pane.Panes = element.Elements("Pane").Select(child => LoadPane(child, factory)).ToList();
			return pane;
		}
	}
}
namespace DevExpress.DashboardCommon.Localization {
	public enum DashboardStringId {
		PropertyPageLayout, PropertyPaperKind, ExportMenuShowTitle, PropertyDocumentScaleMode, PropertyScaleFactor,
		PropertyAutoFitPageCount, PropertyExportParameters, PropertyExportFilters, PropertyDashboardStatePosition,
		PropertyPivotPrintHeadersOnEveryPage, PropertyGridFitToPageWidth, PropertySizeMode, PropertyAutoSize,
		EditingFieldSavingToPdfDialogTitle
	}
	public interface IDashboardLocalizer {
		string GetString(string id);
	}
	/// <summary>
	/// The English texts of the strings.
	/// </summary>
	public static class DashboardLocalizer {
		static readonly Dictionary<DashboardStringId, string> strings = new Dictionary<DashboardStringId, string> {
			{ DashboardStringId.PropertyPageLayout, "Page Layout" },
			{ DashboardStringId.PropertyPaperKind, "Size" },
			{ DashboardStringId.ExportMenuShowTitle, "Show Title" },
			{ DashboardStringId.PropertyDocumentScaleMode, "Scale Mode" },
			{ DashboardStringId.PropertyScaleFactor, "Scale Factor" },
			{ DashboardStringId.PropertyAutoFitPageCount, "Auto Fit Page Count" },
			{ DashboardStringId.PropertyExportParameters, "Parameters" },
			{ DashboardStringId.PropertyExportFilters, "Filters" },
			{ DashboardStringId.PropertyDashboardStatePosition, "Position" },
			{ DashboardStringId.PropertyPivotPrintHeadersOnEveryPage, "Print Headers on Every Page" },
			{ DashboardStringId.PropertyGridFitToPageWidth, "Fit to Page Width" },
			{ DashboardStringId.PropertySizeMode, "Size Mode" },
			{ DashboardStringId.PropertyAutoSize, "Auto Arrange Content" },
			{ DashboardStringId.EditingFieldSavingToPdfDialogTitle, "Export to PDF" },
		};
		/// <summary>
		/// This stub always returns these fixed English texts, whatever the current UI culture. The
		/// library's localizer instead takes them from the active localizer, which an application
		/// can replace or translate.
		/// </summary>
		public static string GetString(DashboardStringId id) {
			return strings[id];
		}
	}
	/// <summary>
	/// The display name is the prefix, the localized text and the suffix, for example
	/// "Include Filters: ".
	/// </summary>
	public class DashboardDisplayNameAttribute : DisplayNameAttribute {
		public DashboardDisplayNameAttribute(DashboardStringId id, string suffix) : this(id, suffix, string.Empty) {
		}
		public DashboardDisplayNameAttribute(DashboardStringId id, string suffix, string prefix)
			: base(prefix + DashboardLocalizer.GetString(id) + suffix) {
		}
	}
}
