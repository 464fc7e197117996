using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using qualenix.Tests.Core;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

namespace qualenix.Tests.App2
{
    /// <summary>A class's queries (Class.XQueries) in the navigation tree (MainForm's ClassTree, made with its defaults);
    /// a query opened from it (Init.Open) shows in the XQuery explorer.</summary>
    [Collection("Core")]
    public class QueryTests
    {
        private readonly CoreFixture core;

        public QueryTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void AClassQueryInTheNavigationTreeOpensInTheQueryExplorer()
        {
            XQuery grid = (XQuery)core.Clients.XQueries["Grid"];
            using (var form = new Form())
            using (var tree = new ClassTree { Dock = DockStyle.Fill, IgnoreChildHosts = true })
            using (var timer = new Timer { Interval = 50 })
            {
                tree.CreateTree(core.Host);
                form.Controls.Add(tree);
                form.Show();
                TreeListNode node = tree.FindNode(grid);
                Assert.NotNull(node);

                // The explorer waits in its own loop until its window is closed.
                XQExplorer shown = null;
                timer.Tick += delegate
                {
                    Form window = Application.OpenForms.Cast<Form>().FirstOrDefault(f => Find<XQExplorer>(f) != null);
                    if (window == null) return;
                    timer.Stop();
                    shown = Find<XQExplorer>(window);
                    window.Hide();
                };
                timer.Start();
                tree.treeList1.FocusedNode = node;
                typeof(Control).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tree.treeList1, new object[] { EventArgs.Empty });

                Assert.NotNull(shown);
                Assert.Same(grid, shown.ViewContext);
                Assert.Equal(grid.XQ, shown.XQText);
                // It runs over the class's objects and gives their rows.
                shown.Run();
                Assert.Contains("ООО Ромашка", shown.Result);
            }
        }
    }
}
