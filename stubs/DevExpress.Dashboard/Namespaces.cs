// Stand-in for the outside libraries: namespaces that 001_DevExpressDashboardWpf imports but takes
// nothing from. Each needs one type to exist.
namespace DevExpress.DashboardCommon.Designer { class Marker { } }
namespace DevExpress.DashboardCommon.DataProcessing { class Marker { } }
namespace DevExpress.DataAccess.Native { class Marker { } }
namespace DevExpress.Xpf.TreeList { class Marker { } }
namespace DevExpress.Xpf.Docking.Platform { class Marker { } }
namespace DevExpress.Xpf.Dashboard.Localization { class Marker { } }
