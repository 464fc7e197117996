/*
 * Tests TreeListViewState over a DevExpress TreeList bound to a flat list of rows. The rows form a
 * tree through oid and p. The test expands nodes 1 and 4, focuses node 5, and saves the state. It
 * then rebinds the tree to a new list, which leaves every node collapsed, and loads the state
 * back. After loading, the same nodes, found by their oid value, must be expanded and focused,
 * while node 2, never expanded, stays closed.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The object tree keeps its view over a reload: the expanded nodes and the focused one, found again by the
    /// key field in the rebuilt nodes.</summary>
    public class TreeListViewStateTests
    {
        /// <summary>
        /// The TreeList binds to these properties: oid is the key and p the parent's oid, empty for
        /// the root.
        /// </summary>
        public class Row
        {
            public string oid { get; set; }
            public string p { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// A new list on each call, so rebinding builds new nodes. Node 1 holds nodes 2 and 4,
        /// which hold nodes 3 and 5.
        /// </summary>
        private static List<Row> Rows()
        {
            return new List<Row>
            {
                new Row { oid = "1", p = "", name = "root" },
                new Row { oid = "2", p = "1", name = "a" },
                new Row { oid = "3", p = "2", name = "a1" },
                new Row { oid = "4", p = "1", name = "b" },
                new Row { oid = "5", p = "4", name = "b1" },
            };
        }

        [Fact]
        public void ExpandedAndFocusedNodesComeBackAfterTheTreeIsReloaded()
        {
            using (var form = new Form())
            {
                // KeyFieldName and ParentFieldName build the hierarchy from the flat rows.
                var tree = new TreeList { Dock = DockStyle.Fill, KeyFieldName = "oid", ParentFieldName = "p" };
                form.Controls.Add(tree);
                form.Show();
                tree.DataSource = Rows();
                tree.FindNodeByFieldValue("oid", "1").Expanded = true;
                tree.FindNodeByFieldValue("oid", "4").Expanded = true;
                tree.FocusedNode = tree.FindNodeByFieldValue("oid", "5");

                var state = new TreeListViewState(tree);
                state.SaveState();
                // Settings loaded again: the nodes are built anew, all collapsed.
                tree.DataSource = null;
                tree.DataSource = Rows();
                Assert.False(tree.FindNodeByFieldValue("oid", "4").Expanded);
                // The nodes are restored by key value, since the node objects saved earlier no
                // longer exist.
                state.LoadState();

                Assert.True(tree.FindNodeByFieldValue("oid", "1").Expanded);
                Assert.True(tree.FindNodeByFieldValue("oid", "4").Expanded);
                Assert.False(tree.FindNodeByFieldValue("oid", "2").Expanded);
                Assert.Equal("5", tree.FocusedNode.GetValue("oid"));
            }
        }
    }
}
