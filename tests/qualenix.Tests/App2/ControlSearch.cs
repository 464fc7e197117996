using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace qualenix.Tests.App2
{
    /// <summary>Finds a control of a type among a window's or control's children, depth first, or lists them all; lists a
    /// tree view's nodes, depth first.</summary>
    static class ControlSearch
    {
        public static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        public static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Nodes(n.Nodes)));
        }
    }
}
