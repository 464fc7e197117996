// Stand-in for the DevExpress bars library: namespaces 005 imports without using any of their types
// (MainForm.Events.cs); each needs one public type to exist. Not the vendor's code.
namespace DevExpress.XtraBars.Navigation
{
    /// <summary>Where a navigation pane shows its pages.</summary>
    public enum NavigationPaneState { Default, Expanded, Collapsed, Regular }
}

namespace DevExpress.XtraBars.ControlsContainer
{
    /// <summary>How a contained control is shown.</summary>
    public enum ContainerShowMode { Default, Docked, Floating }
}
