// <summary>Редактор свойства Tyep области.</summary>
using System.Windows.Forms;
using qualenix.Services;

namespace qualenix.AttributeEditors {
	/// <summary>
	/// Редактор свойства Tyep области.
	/// </summary>
	public class DomainTypeEditor : UITypeListEditor {
		/// <summary>
		/// Fixed set of allowed domain type names shown in the drop-down list.
		/// </summary>
		protected override string[] List {
			get {
				return new string[] {
				"ORGANIZATION",
				"DEVELOPER",
				"SOLUTION",
				"MODULE",
				"CONFIGURATION"
				};
			}
		}
	}
}
