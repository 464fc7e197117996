using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using qualenix.Tests.App2;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.Lib
{
    /// <summary>'Найти объект' (Dialog.SelectObject): NameListControl lists its class index's answer to the control's
    /// query (element X { subsequence( for ... order by $a/@name ...) }).</summary>
    [Collection("Core")]
    public class NameListTests
    {
        private readonly CoreFixture core;

        public NameListTests(CoreFixture core)
        {
            this.core = core;
        }

        private static IEnumerable<TreeListNode> All(TreeListNodes nodes)
        {
            return nodes.Cast<TreeListNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        [Fact]
        public void TheListShowsTheClassObjectsByName()
        {
            Common.Connection = core.Connection;
            using (NameListControl list = new NameListControl(core.Clients, string.Empty))
            {
                CheckBoxControl box = ControlSearch.Find<CheckBoxControl>(list);
                Assert.Equal(new[] { "АО Василёк", "ИП Лютиков", "ООО Ромашка" },
                    All(box.Nodes).Where(n => n.Tag is Object).Select(n => n.GetDisplayText(0)).ToArray());
            }
        }

        /// <summary>Dialog.SelectObject turns the list's check boxes off after its first fill: the filled list stays
        /// expanded, the objects shown as the window opens.</summary>
        [Fact]
        public void SelectObjectOpensWithTheObjectsShown()
        {
            Common.Connection = core.Connection;
            string[] names = { "АО Василёк", "ИП Лютиков", "ООО Ромашка" };
            string[] shown = null;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                DialogForm form = Application.OpenForms.OfType<DialogForm>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                timer.Dispose();
                shown = ControlSearch.Nodes(ControlSearch.Find<TreeView>(form).Nodes).Where(n => n.IsVisible).Select(n => n.Text).ToArray();
                form.Close();
            };
            timer.Start();
            Assert.Null(Dialog.SelectObject(new SelectMode(core.Clients)));
            Assert.Equal(names, shown.Intersect(names));
        }
    }
}
