// Stand-in for the DevExpress library (DevExpress.Data, DevExpress.Accessibility), written from
// the callers' usage in 004/005.
using System;
using System.ComponentModel;

namespace DevExpress.Data
{
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }

    /// <summary>Which row was selected or unselected (-1 and Refresh for many at once).</summary>
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, -1) { }
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow)
        {
            Action = action;
            ControllerRow = controllerRow;
        }
        public CollectionChangeAction Action { get; private set; }
        public int ControllerRow { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace DevExpress.Accessibility
{
    /// <summary>Accessibility data of an editor, named when an editor is registered.</summary>
    public class BaseAccessible
    {
        public virtual string Name { get; set; }
    }

    public class ButtonEditAccessible : BaseAccessible
    {
        public ButtonEditAccessible() { }
        public ButtonEditAccessible(DevExpress.XtraEditors.Repository.RepositoryItem item) { Item = item; }
        public DevExpress.XtraEditors.Repository.RepositoryItem Item { get; private set; }
    }
}
