using System.Windows.Forms;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The object history screens: each save of an object is a row of the class's change list; an object's own
    /// list keeps only its rows.</summary>
    [Collection("Core")]
    public class HistoryTests
    {
        private readonly CoreFixture core;

        public HistoryTests(CoreFixture core)
        {
            this.core = core;
        }

        private int ShownChangesOf(string oid, Item item = null)
        {
            using (var form = new Form())
            {
                var history = new ObjectHistoryControl(null, item ?? core.Clients, item != null) { Dock = DockStyle.Fill };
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

        [Fact]
        public void AnObjectsHistoryShowsOnlyItsOwnChanges()
        {
            Object mine = core.Clients.GetObject("000000000000111");
            Object other = core.Clients.GetObject("000000000000112");
            mine.Root.SetAttribute("inn", "7701000009");
            Assert.True(mine.Save());
            other.Root.SetAttribute("inn", "7802000009");
            Assert.True(other.Save());

            Assert.NotEqual(0, ShownChangesOf(mine.oid, mine));
            Assert.Equal(0, ShownChangesOf(other.oid, mine));
        }
    }
}
