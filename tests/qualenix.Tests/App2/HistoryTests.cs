using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The class's object history screen: each save of an object is a row of the change list it shows.</summary>
    [Collection("Core")]
    public class HistoryTests
    {
        private readonly CoreFixture core;

        public HistoryTests(CoreFixture core)
        {
            this.core = core;
        }

        private int ShownChangesOf(string oid)
        {
            using (var form = new Form())
            {
                var history = new ObjectHistoryControl(null, core.Clients, false) { Dock = DockStyle.Fill };
                form.Controls.Add(history);
                form.Show();
                Application.DoEvents();
                return int.Parse(history.DataSource.Root.XQuery("count(DATA/R[@o='" + oid + "'])"));
            }
        }

        [Fact]
        public void EachSaveOfAnObjectIsARowOfTheClassHistory()
        {
            Object obj = core.Clients.GetObject("000000000000113");
            int before = ShownChangesOf(obj.oid);

            obj.Root.SetAttribute("city", "Омск");
            Assert.True(obj.Save());
            obj.Root.SetAttribute("city", "Новосибирск");
            Assert.True(obj.Save());

            Assert.Equal(before + 2, ShownChangesOf(obj.oid));
        }
    }
}
