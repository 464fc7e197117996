/*
 * Hosts the info panel on a shown form and checks its lazy tree. At first, the top node carries
 * the domain as its Tag and has a single placeholder child whose Tag is null. The node is expanded
 * once through the node itself, then collapsed and reopened through the inner TreeView, found by
 * walking the control tree. Each time it must hold the same rows, and BeforeExpand must be raised
 * twice.
 */
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using qualenix.Tests.Core;
using qualenix.Visual.Controls.Service;
using Xunit;

namespace qualenix.Tests.DevExpress
{
    /// <summary>The tree list's rule the info panel rests on: a node is filled lazily, its placeholder child replaced in
    /// BeforeExpand, each time it is opened (by code or by the user), and the tree shows what the handler added.</summary>
    [Collection("Core")]
    public class TreeListTests
    {
        private readonly CoreFixture core;

        public TreeListTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void InfoPanelFillsADomainNodeWhenItOpens()
        {
            using (var form = new Form())
            {
                var info = new InfoControl(core.Demo) { Dock = DockStyle.Fill };
                form.Controls.Add(info);
                form.Show();
                TreeList tree = Descendants(info).OfType<TreeList>().Single();
                TreeListNode domain = tree.Nodes[0];
                Assert.Same(core.Demo, domain.Tag);
                Assert.Null(domain.Nodes.Single().Tag);

                int opened = 0;
                tree.BeforeExpand += (s, e) => opened++;
                domain.Expanded = true;
                Assert.Contains(domain.Nodes, n => n.GetDisplayText(0).Trim() == "Name");
                Assert.Contains(domain.Nodes, n => n.GetDisplayText(1) == core.Demo.Name);
                TreeView view = Descendants(tree).OfType<TreeView>().Single();
                Assert.True(view.Nodes[0].IsExpanded);
                Assert.Equal(domain.Nodes.Count, view.Nodes[0].Nodes.Count);

                int rows = domain.Nodes.Count;
                view.Nodes[0].Collapse();
                view.Nodes[0].Expand();
                // Reopening must replace the rows, not append to them: rows holds the count from
                // the first fill, so any duplicate would raise the count.
                Assert.Equal(rows, domain.Nodes.Count);
                Assert.Equal(rows, view.Nodes[0].Nodes.Count);
                Assert.Equal(2, opened);
            }
        }

        /// <summary>
        /// Walks the control tree depth first, yielding each child before its own descendants; the
        /// control passed in is not yielded.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control grandChild in Descendants(child))
                    yield return grandChild;
            }
        }
    }
}
