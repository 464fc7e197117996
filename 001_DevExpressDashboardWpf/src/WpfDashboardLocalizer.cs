/*
 * Singleton localizer, created by the static constructor, that forwards lookups to
 * DashboardLocalizer. The string-keyed overload parses the key as a DashboardStringId name, so an
 * unknown name throws ArgumentException.
 */
using DevExpress.DashboardWpf.Internal;
using System;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Localization;

namespace DevExpress.DashboardWpf {
	public class WpfDashboardLocalizer : IDashboardLocalizer {
		public static WpfDashboardLocalizer Instance { get; private set; }
		WpfDashboardLocalizer() {
		}
		static WpfDashboardLocalizer() {
			Instance = new WpfDashboardLocalizer();
		}
		public string GetString(DashboardStringId id) {
			return DashboardLocalizer.GetString(id);
		}
		string IDashboardLocalizer.GetString(string id) {
			return GetString((DashboardStringId)Enum.Parse(typeof(DashboardStringId), id));
		}
	}
}
