using System.Collections.Generic;
using System.Linq;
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
    }
}
