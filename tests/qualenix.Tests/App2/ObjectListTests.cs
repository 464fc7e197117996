using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using qualenix.Tests.Core;
using telveTor.Branding;
using Xunit;
using static qualenix.Tests.App2.ControlSearch;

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

        private string[] Shown<T>(string command, Func<T, string[]> read, string search = null, Class cls = null, Action<Control> act = null) where T : Control
        {
            // The grid loads on a worker task and binds on the UI thread's context; the thread's own context comes back
            // after, so later tests' server events are not posted to a loop nobody runs.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var form = new ViewForm(cls ?? core.Clients, command))
                {
                    form.Show();
                    string[] shown = Read(form, read, new string[0]);
                    if (act != null)
                    {
                        act(form);
                        return Read(form, read, shown);
                    }
                    if (search == null) return shown;
                    // The list's search box and its button, as the user types and runs a search.
                    ToolStripItem[] items = Items(form).ToArray();
                    items.First(i => i.Name == "tbSearchText").Text = search;
                    items.First(i => i.Name == "tbSearch").PerformClick();
                    return Read(form, read, shown);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>What the view shows once it is loaded and differs from before.</summary>
        private static string[] Read<T>(Control form, Func<T, string[]> read, string[] before) where T : Control
        {
            string[] shown = before;
            for (int i = 0; i < 100 && (shown.Length == 0 || shown.SequenceEqual(before)); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
                T shownIn = Find<T>(form);
                if (shownIn != null)
                    shown = read(shownIn);
            }
            return shown;
        }

        private static System.Collections.Generic.IEnumerable<ToolStripItem> Items(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                var strip = c as ToolStrip;
                if (strip != null)
                    foreach (ToolStripItem item in strip.Items) yield return item;
                foreach (ToolStripItem item in Items(c)) yield return item;
            }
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

        /// <summary>'XML' (a View), switched on, chosen in an object's menu opens the object in a view form showing its
        /// XML; it ran bare, and the control it made had no form.</summary>
        [Fact]
        public void XmlCommandFromTheObjectMenuShowsTheObjectsXml()
        {
            if (Branding.GlobalBranding == null) Branding.GlobalBranding = Branding.GetBrandingByHostId("localhost");
            Object obj = core.Clients.GetObject("000000000000111");
            Method xml = core.Clients.FindMethod("ShowXml");
            xml.Active = true;
            try
            {
                using (var menu = new ContextMenuStrip())
                {
                    Menus.CreateMenuItems(menu.Items, obj, obj);
                    menu.Items.Cast<ToolStripItem>().First(i => ((RunableStruct)i.Tag).Method.Name == "ShowXml").PerformClick();
                }
                using (ViewForm form = Application.OpenForms.OfType<ViewForm>().Single())
                {
                    Assert.Same(obj, form.RootContext);
                    Assert.Equal(obj.XML, Find<XmlControl>(form).XML);
                }
            }
            finally
            {
                xml.Active = false;
            }
        }

        /// <summary>The list's own search: the server's search of the class's index gives the rows that match.</summary>
        [Fact]
        public void SearchInTheGridKeepsOnlyTheMatchingObjects()
        {
            string[] cells = Shown<DataGridView>("GridControl",
                g => g.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToArray(),
                "7802");
            Assert.Contains("АО Василёк", cells);
            Assert.DoesNotContain("ООО Ромашка", cells);
        }

        /// <summary>A class's filter ('Фильтр'): its list shows the objects that pass it.</summary>
        [Fact]
        public void GridOfAFilteredClassListsTheObjectsThatPassTheFilter()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            contracts.Filter = "@sum > 1500";
            try
            {
                string[] cells = Shown<DataGridView>("GridControl",
                    g => g.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToArray(),
                    cls: contracts);
                Assert.Contains("Д-2", cells);
                Assert.DoesNotContain("Д-1", cells);
            }
            finally
            {
                contracts.ReloadClassFromServer();
                contracts.Reset();
                contracts.Indexes.Clear();
            }
        }

        private static string[] Cells(DataGridView g)
        {
            return g.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToArray();
        }

        /// <summary>The class's pack setting, as its editor saves it (ArrayEditor).</summary>
        private static void SetPack(Class cls, PackMode mode, string field)
        {
            var pack = new Pack { ContextItem = cls, PackMode = mode, Field = field };
            pack.SaveServerXML(pack.XQ);
            pack.Save();
            Assert.True(cls.Save());
        }

        /// <summary>The list's pack strip: the server keys the objects by the class's pack setting, so a pack by a
        /// field offers the field's values and keeps the objects of the one chosen, and its '?' those with no value; a
        /// period of some days and a month's button ("2026-02", no '*') on a pack by months keep the objects dated in
        /// them.</summary>
        [Fact]
        public void APackByAFieldItsUnknownPackAPeriodOfDaysAndAMonthKeepTheirObjects()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            SetPack(core.Clients, PackMode.Field, "@city");
            SetPack(contracts, PackMode.Month, "@date");
            Object noCity = core.Clients.CreateObject(core.Clients, true);
            noCity.Root.SetAttribute("name", "ООО Без города");
            Assert.True(noCity.Save());
            try
            {
                string[] moscow = Shown<DataGridView>("GridControl", Cells, act: form => Items(form).First(i => Convert.ToString(i.Tag) == "МОСКВА").PerformClick());
                Assert.Contains("ООО Ромашка", moscow);
                Assert.DoesNotContain("АО Василёк", moscow);
                Assert.DoesNotContain("ИП Лютиков", moscow);

                string[] unknown = Shown<DataGridView>("GridControl", Cells, act: form => Items(form).First(i => i.AccessibleName == "?").PerformClick());
                Assert.Contains("ООО Без города", unknown);
                Assert.DoesNotContain("ООО Ромашка", unknown);

                // The period dialog's choice (PackToolStrip, 'Период').
                string[] days = Shown<DataGridView>("GridControl", Cells, cls: contracts,
                    act: form => Find<PackToolStrip>(form).PackName = Utils.CompressPackMask(new DateTime(2026, 1, 10), new DateTime(2026, 1, 20)));
                Assert.Contains("Д-1", days);
                Assert.DoesNotContain("Д-2", days);

                // The month a month button ('Месяц', 'Пр.мес.', '<', '>') asks for.
                string[] february = Shown<DataGridView>("GridControl", Cells, cls: contracts, act: form => Find<PackToolStrip>(form).PackName = "2026-02");
                Assert.Contains("Д-2", february);
                Assert.DoesNotContain("Д-1", february);
            }
            finally
            {
                noCity.Remove();
                foreach (Class cls in new[] { core.Clients, contracts })
                {
                    foreach (Pack p in cls.Packets.ToArray()) p.Remove();
                    cls.Save();
                }
            }
        }

        /// <summary>An open class list follows the class's objects as the server holds them: a new object appears once
        /// saved, its saved change shows, and it goes once deleted.</summary>
        [Fact]
        public void APeriodsPackMaskHasNoEmptyEntry()
        {
            // The compact pack panel reads the period's end year from the mask's last entry.
            string[] entries = Utils.CompressPackMask(new DateTime(2026, 1, 10), new DateTime(2026, 1, 20)).Split(';');
            Assert.Equal("2026-01-20*", entries.Last());
            Assert.DoesNotContain("", entries);
        }

        [Fact]
        public void GridFollowsSaveCreateAndDelete()
        {
            using (new ServerEventsOnThisThread())
            {
                using (var form = new ViewForm(core.Clients, "GridControl"))
                {
                    form.Show();
                    Func<DataGridView, string[]> cells = g => g.Rows.Cast<DataGridViewRow>()
                        .SelectMany(r => r.Cells.Cast<DataGridViewCell>()).Select(c => Convert.ToString(c.Value)).ToArray();
                    string[] shown = Read(form, cells, new string[0]);
                    Object created = core.Clients.CreateObject(core.Clients, true);
                    created.Root.SetAttribute("name", "ООО Новое");
                    Assert.True(created.Save());
                    shown = Read(form, cells, shown);
                    Assert.Contains("ООО Новое", shown);

                    created.Root.SetAttribute("name", "ООО Переименованное");
                    Assert.True(created.Save());
                    shown = Read(form, cells, shown);
                    Assert.Contains("ООО Переименованное", shown);
                    Assert.DoesNotContain("ООО Новое", shown);

                    Assert.True(created.Remove());
                    shown = Read(form, cells, shown);
                    Assert.DoesNotContain("ООО Переименованное", shown);
                    Assert.Contains("ООО Ромашка", shown);
                }
            }
        }

        /// <summary>A filter set on the class in its configurator ('Настройка') and saved reaches the class's list
        /// already open: its rows are those that pass the filter.</summary>
        [Fact]
        public void AnOpenGridFollowsAFilterSavedInTheConfigurator()
        {
            var mainContext = typeof(Utils).GetField("_cnt", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object priorMain = mainContext.GetValue(null);
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            try
            {
                string[] cells = Shown<DataGridView>("GridControl", Cells, cls: contracts, act: form =>
                {
                    Utils.MainSynchronizationContext = SynchronizationContext.Current;
                    Assert.Contains("Д-1", Cells(Find<DataGridView>(form)));
                    var config = new ConfigControl(form, contracts);
                    contracts.Filter = "@sum > 1500";
                    config.Save();
                });
                Assert.Contains("Д-2", cells);
                Assert.DoesNotContain("Д-1", cells);
            }
            finally
            {
                mainContext.SetValue(null, priorMain);
                contracts.Filter = "";
                contracts.Save();
            }
        }

        /// <summary>Presses the buttons with these texts, one in each button dialog that opens.</summary>
        private static void ClickWhenShown(params string[] texts)
        {
            int next = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Button button = Application.OpenForms.OfType<DialogForm>().Where(f => f.Visible)
                    .SelectMany(f => f.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>())
                    .FirstOrDefault(b => b.Text == texts[next]);
                if (button == null) return;
                if (++next == texts.Length) timer.Dispose();
                button.PerformClick();
            };
            timer.Start();
        }

        /// <summary>Two rows chosen in the list keep their selection under a right click on one of them, and the
        /// menu's 'Объединить объекты' gets both: one object is left.</summary>
        [Fact]
        public void RightClickKeepsTheChosenRowsAndJoinObjectsJoinsThem()
        {
            Object[] made = new[] { "Слияние 1", "Слияние 2" }.Select(name =>
            {
                Object o = core.Clients.CreateObject(core.Clients, true);
                o.Root.SetAttribute("name", name);
                Assert.True(o.Save());
                return o;
            }).ToArray();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            try
            {
                using (var form = new ViewForm(core.Clients, "GridControl"))
                {
                    form.Show();
                    Read<DataGridView>(form, g => g.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[0].Value))
                        .Where(v => v.StartsWith("Слияние")).ToArray(), new string[0]);
                    DataGridView grid = Find<DataGridView>(form);
                    int[] rows = grid.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToString(r.Cells[0].Value).StartsWith("Слияние"))
                        .Select(r => r.Index).ToArray();
                    Assert.Equal(2, rows.Length);
                    grid.ClearSelection();
                    foreach (int row in rows)
                        grid.Rows[row].Selected = true;
                    System.Drawing.Rectangle cell = grid.GetCellDisplayRectangle(0, rows[1], false);
                    typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                        .Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0) });
                    Item chosen = Find<GridControl>(form).RunContext;
                    using (var menu = new ContextMenuStrip())
                    {
                        Menus.CreateMenuItems(menu.Items, chosen, core.Clients);
                        ClickWhenShown("Все в один", "Любой");
                        menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Объединить объекты").PerformClick();
                    }
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            string[] left = made.Select(o => o.oid).Where(oid => core.Clients.XQuery("string(//OBJECT[@oid='" + oid + "']/@oid)") != "").ToArray();
            Assert.Single(left);
            core.Clients.DeleteObject(left[0], false);
        }

        /// <summary>'Копировать/переместить объект(ы)' on Д-1, 'Копировать', Архив договоров ticked in the class chooser,
        /// whose tree gets the keyboard meanwhile and builds its menu (state handlers on the shared Init): Д-1 is copied
        /// there, the command having kept its own object.</summary>
        [Fact]
        public void CopyThroughAClassChooserWhoseTreeHasTheKeyboardCopiesTheObject()
        {
            Class[] demo = core.Demo.Class.Classes.OfType<Class>().ToArray();
            Class contracts = demo.First(c => c.Name == "Договоры"), archive = demo.First(c => c.Name == "Архив договоров");
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                ClassTree chooser = Application.OpenForms.OfType<DialogForm>().Where(f => f.Visible).Select(f => Find<ClassTree>(f))
                    .FirstOrDefault(t => t != null);
                if (chooser == null) return;
                timer.Dispose();
                Items(chooser).First(i => i.Name == "tbUp").PerformClick();
                chooser.ExpandByItem(archive, true).Checked = true;
                Find<TreeView>(chooser).Focus();
                chooser.FindForm().AcceptButton.PerformClick();
            };
            timer.Start();
            using (var menu = new ContextMenuStrip())
            {
                Menus.CreateMenuItems(menu.Items, contracts.GetObject("000000000000121"), contracts);
                ClickWhenShown("Копировать");
                menu.Items.Cast<ToolStripItem>().First(i => ((RunableStruct)i.Tag).Method.Name == "MoveObject").PerformClick();
            }
            string copy = archive.XQuery("string(//OBJECT[@name='Д-1']/@oid)");
            Assert.NotEqual("", copy);
            archive.DeleteObject(copy, false);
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
