using System.Windows.Forms;

namespace qualenix.Tests.App2
{
    /// <summary>Finds a control of a type among a window's or control's children, depth first.</summary>
    static class ControlSearch
    {
        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }
    }
}
