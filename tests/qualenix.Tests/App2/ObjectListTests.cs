using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The class's object list screens (Init.GridControl, Init.TreeControl): the class's objects as grid rows
    /// and as tree nodes.</summary>
    [Collection("Core")]
    public class ObjectListTests
    {
        private readonly CoreFixture core;

        public ObjectListTests(CoreFixture core)
        {
            this.core = core;
        }

        private string[] Shown<T>(string command, Func<T, string[]> read) where T : Control
        {
            // The grid loads on a worker task and binds on the UI thread's context; the thread's own context comes back
            // after, so later tests' server events are not posted to a loop nobody runs.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var form = new ViewForm(core.Clients, command))
                {
                    form.Show();
                    string[] shown = new string[0];
                    for (int i = 0; i < 100 && shown.Length == 0; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                        T shownIn = Find<T>(form);
                        if (shownIn != null)
                            shown = read(shownIn);
                    }
                    return shown;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                T found = c as T ?? Find<T>(c);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void GridListsTheClassObjects()
        {
            string[] cells = Shown<DataGridView>("GridControl",
                g => g.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToArray());
            Assert.Contains("ООО Ромашка", cells);
            Assert.Contains("ИП Лютиков", cells);
        }

        /// <summary>A view command in a class's menu (the navigation tree's) opens the class in a view form with that
        /// view; run bare, the view control would have no form.</summary>
        [Fact]
        public void ViewCommandFromTheClassMenuOpensAViewFormWithThatView()
        {
            using (var menu = new ContextMenuStrip())
            {
                Menus.CreateMenuItems(menu.Items, core.Clients, core.Clients);
                ToolStripItem entry = menu.Items.Cast<ToolStripItem>().First(i => ((RunableStruct)i.Tag).Method.Name == "TreeControl");
                entry.PerformClick();
            }
            ViewForm form = Application.OpenForms.OfType<ViewForm>().Single();
            try
            {
                Assert.Same(core.Clients, form.RootContext);
                Assert.NotNull(Find<TreeControl>(form));
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void TreeListsTheClassObjects()
        {
            string[] nodes = Shown<TreeView>("TreeControl",
                t => t.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());
            Assert.Contains("ООО Ромашка", nodes);
            Assert.Contains("ИП Лютиков", nodes);
        }
    }
}
