using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>The tree list's rule the info and class trees rest on: a node is loaded lazily, its placeholder child
    /// replaced in BeforeExpand, whether the code or the user opens it; a handler can refuse the expansion.</summary>
    public class TreeListTests
    {
        [Fact]
        public void BeforeExpandFillsTheNodeAndTheTreeShowsWhatItAdded()
        {
            using (var form = new Form())
            {
                var tree = new TreeList { Dock = DockStyle.Fill };
                tree.Columns.AddRange(new[] { new TreeListColumn { FieldName = "text", Visible = true, VisibleIndex = 0 } });
                form.Controls.Add(tree);
                form.Show();
                int loads = 0;
                tree.BeforeExpand += (s, e) =>
                {
                    if (e.Node.Tag as string == "locked")
                    {
                        e.CanExpand = false;
                        return;
                    }
                    loads++;
                    e.Node.Nodes.Clear();
                    tree.AppendNode(new object[] { "child of " + e.Node.GetDisplayText(0) }, e.Node);
                };
                TreeListNode host = tree.AppendNode(new object[] { "host" }, null);
                tree.AppendNode(null, host);
                TreeListNode locked = tree.AppendNode(new object[] { "locked" }, null, "locked");
                tree.AppendNode(null, locked);
                TreeView view = (TreeView)tree.Controls[0];

                host.Expanded = true;
                Assert.Equal(1, loads);
                Assert.Equal("child of host", host.Nodes[0].GetDisplayText(0));
                Assert.True(view.Nodes[0].IsExpanded);
                Assert.Equal("child of host", view.Nodes[0].Nodes[0].Text);

                view.Nodes[0].Collapse();
                view.Nodes[0].Expand();
                Assert.Equal(2, loads);
                Assert.Equal(1, view.Nodes[0].Nodes.Count);

                locked.Expanded = true;
                view.Nodes[1].Expand();
                Assert.False(locked.Expanded);
                Assert.False(view.Nodes[1].IsExpanded);
                Assert.Equal(2, loads);
            }
        }
    }
}
