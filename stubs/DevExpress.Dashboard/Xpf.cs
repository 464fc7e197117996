// Stand-in for the outside WPF control library's helpers (DevExpress.Xpf), written from the calls
// that 001_DevExpressDashboardWpf makes. These need no WPF, so the logic that uses them runs under
// Mono.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.Xpf.Core {
	public class ObservableCollectionCore<T> : ObservableCollection<T> {
	}
}
namespace DevExpress.Xpf.Core.Native {
	/// <summary>
	/// Runs an action at once, or, while the condition holds, keeps the latest one until
	/// PerformForce.
	/// </summary>
	public class PostponedAction {
		readonly Func<bool> postpone;
		Action action;
		public PostponedAction(Func<bool> postpone) {
			this.postpone = postpone;
		}
		public void PerformPostpone(Action action) {
			if(postpone())
				this.action = action;
			else {
				this.action = null;
				action();
			}
		}
		public void PerformForce() {
			Action pending = action;
			action = null;
			if(pending != null)
				pending();
		}
	}
}
namespace DevExpress.Xpf.Utils {
	/// <summary>
	/// The modifier keys held down, as the host view reports them.
	/// </summary>
	public static class KeyboardHelper {
		public static bool IsControlPressed { get; set; }
		public static bool IsShiftPressed { get; set; }
	}
}
namespace DevExpress.Xpf.Editors.Helpers {
	/// <summary>
	/// The theme that editors are drawn with; one for the whole application.
	/// </summary>
	public static class ThemeHelper {
		public static string ApplicationThemeName { get; set; }
		public static string GetEditorThemeName(object element) {
			return ApplicationThemeName;
		}
	}
}
namespace DevExpress.Xpf.Dashboard.Themes {
	public enum DashboardControlThemeKeys { }
	public enum MapItemThemeKeys { }
	/// <summary>
	/// A resource key: a theme key within a theme. Keys are equal when both parts are.
	/// </summary>
	public class DashboardControlThemeKeyExtension {
		public DashboardControlThemeKeys ResourceKey { get; set; }
		public string ThemeName { get; set; }
		public override bool Equals(object obj) {
			DashboardControlThemeKeyExtension key = obj as DashboardControlThemeKeyExtension;
			return key != null && key.ResourceKey == ResourceKey && key.ThemeName == ThemeName;
		}
		public override int GetHashCode() {
			return ResourceKey.GetHashCode();
		}
	}
}
