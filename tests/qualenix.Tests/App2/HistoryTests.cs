using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.BandedGrid;
using qualenix.Tests.Core;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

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

        /// <summary>Chooses 'Сравнить с предыдущей версией' in a history's row menu on its last row (of count).</summary>
        private static void CompareLastRow(Control history, int count)
        {
            var grid = Find<global::DevExpress.XtraGrid.GridControl>(history);
            var view = (BandedGridView)grid.FocusedView;
            view.FocusedRowHandle = count - 1;
            view.ClearSelection();
            view.SelectRow(count - 1);
            grid.ContextMenuStrip.Show(grid, 0, 0);
            grid.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Сравнить с предыдущей версией").PerformClick();
            grid.ContextMenuStrip.Close();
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

        [Fact]
        public void CompareWithThePreviousVersionFindsTheEarlierSave()
        {
            Object obj = core.Clients.GetObject("000000000000113");
            // the history's times are whole seconds; an earlier change is one of an earlier time
            Thread.Sleep(1100);
            obj.Root.SetAttribute("city", "Томск");
            Assert.True(obj.Save());
            Thread.Sleep(1100);
            obj.Root.SetAttribute("inn", "5403000013");
            Assert.True(obj.Save());

            using (var form = new Form())
            {
                form.Show();
                // as the object's command makes it: the host exists, so Load runs as the parent is set
                var history = new ObjectHistoryControl(form, obj, true) { Dock = DockStyle.Fill };
                Application.DoEvents();
                CompareLastRow(history, history.DataSource.Count);

                // the last row holds the object as the first save left it, the one before it as it was before
                using (Form shown = Application.OpenForms.Cast<Form>().Single(f => Find<ObjectsComparer>(f) != null))
                    Assert.Equal(new[] { "city" }, Find<ObjectsComparer>(shown).Changes);
            }
        }

        /// <summary>The class history ('История класса'): a save's row compared with the previous version opens the
        /// compare of the class as that save found it with the class before the save ahead of it.</summary>
        [Fact]
        public void TheClassHistoryComparesASaveWithThePreviousVersion()
        {
            Class cls = core.Clients;
            string hint = cls.Hint;
            try
            {
                foreach (string text in new[] { "Первое описание", "Второе описание" })
                {
                    Thread.Sleep(1100);
                    cls.Hint = text;
                    Assert.True(cls.Save());
                }
                using (var form = new Form())
                {
                    var history = new BackupControl(form, cls) { Dock = DockStyle.Fill };
                    form.Show();
                    Application.DoEvents();
                    CompareLastRow(history, history.DataSource.Count);

                    using (Form shown = Application.OpenForms.Cast<Form>().Single(f => Find<CompareView>(f) != null))
                        Assert.NotEmpty(Find<CompareView>(shown).RightChanges);
                }
            }
            finally
            {
                cls.Hint = hint;
                cls.Save();
            }
        }
    }
}
