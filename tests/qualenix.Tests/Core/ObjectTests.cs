/*
 * Checks the life of stored objects of a class: creating, saving twice, reading back, deleting,
 * rolling back unsaved edits, joining several objects into one, and splitting an ObjectList into
 * packs. Each test deletes the objects it made. Table field settings it changes are put back in
 * finally. Joins go through Join, which installs a shown MainWindow as Common.MainForm for the
 * length of the call.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace qualenix.Tests.Core
{
    [Collection("Core")]
    public class ObjectTests
    {
        private readonly CoreFixture core;

        public ObjectTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void NewObjectIsStoredEditedAndDeleted()
        {
            Class clients = core.Clients;
            Object obj = clients.CreateObject();
            // A new object already has an oid before it is saved, but it is not InBase until Save
            // succeeds.
            Assert.False(obj.InBase);
            Assert.True(obj.IsObject);
            string oid = obj.oid;

            obj.Root.SetAttribute("name", "ООО Тест");
            Assert.True(obj.Save());
            Assert.True(obj.InBase);
            // The second Save updates the stored object rather than adding another one. Both
            // attributes are then read back through LoadObjectXml.
            obj.Root.SetAttribute("city", "Тверь");
            Assert.True(obj.Save());
            using (var stored = new xmlDocument(clients.LoadObjectXml(oid)))
            {
                Assert.Equal("ООО Тест", stored.Root.GetAttribute("name"));
                Assert.Equal("Тверь", stored.Root.GetAttribute("city"));
            }

            Assert.True(clients.DeleteObject(oid, false));
            // A deleted object's LoadObjectXml is empty. The join tests below use this to tell
            // which oids survive.
            Assert.Equal(string.Empty, clients.LoadObjectXml(oid));
        }

        [Fact]
        public void ObjectIsKeptPerClassAndGoesBackToTheStoredState()
        {
            Object obj = core.Clients.GetObject("000000000000112");
            Assert.Equal("АО Василёк", obj.Root.GetAttribute("name"));
            Assert.Same(core.Clients, obj.Class);
            // GetObject keeps one instance per oid within the class, so a second call returns the
            // same object.
            Assert.Same(obj, core.Clients.GetObject("000000000000112"));

            obj.Root.SetAttribute("name", "changed, not saved");
            // RollBack brings back the stored state, dropping the unsaved name change.
            obj.RollBack();
            Assert.Equal("АО Василёк", obj.Root.GetAttribute("name"));
        }

        /// <summary>'Объединить объекты' with 'Самый новый' keeps the object made last: the server gives each object its
        /// creation date (date, to the second), which JoinObjects compares.</summary>
        [Fact]
        public void JoinIntoTheNewestKeepsTheObjectMadeLast()
        {
            string[] made = new[] { "Первый", "Второй", "Третий" }.Select((name, i) =>
            {
                // Creation dates are stored to the second, so every object after the first waits
                // 1.1 s to get a later date than the one before it.
                if (i > 0) Thread.Sleep(1100);
                Object o = core.Clients.CreateObject();
                o.Root.SetAttribute("name", name);
                Assert.True(o.Save());
                return o.oid;
            }).ToArray();
            Join(core.Clients, made, JoinMode.LastDate);
            // Only the third, newest oid still loads. It is then deleted, leaving Clients as it
            // was.
            Assert.Equal(new[] { made[2] }, made.Where(oid => core.Clients.LoadObjectXml(oid) != string.Empty));
            core.Clients.DeleteObject(made[2], false);
        }

        /// <summary>A table field with a key and a quantity field joins its rows by the key, the quantities
        /// summed.</summary>
        [Fact]
        public void JoinSumsATableFieldsRowsByTheirKey()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            var items = (TableField)contracts.Fields.OfType<Field>().Single(f => f.Name == "items");
            // KeyField and QttField are @-prefixed attribute paths within a row. The join merges
            // rows with equal product and adds up their qty.
            items.KeyField = "@product";
            items.QttField = "@qty";
            try
            {
                // Two contracts, each with a single items row for the same product, with
                // quantities 2 and 3.
                string[] made = new[] { "2", "3" }.Select(qty =>
                {
                    Object o = contracts.CreateObject();
                    o.Root.SetAttribute("name", "Д-" + qty);
                    xmlElement row = o.Root.CreateChildElement("items");
                    row.SetAttribute("product", "Бумага");
                    row.SetAttribute("qty", qty);
                    Assert.True(o.Save());
                    return o.oid;
                }).ToArray();
                Join(contracts, made, JoinMode.Any);
                // With JoinMode.Any either contract may be kept. Single finds the survivor and
                // fails if none or both remain.
                string kept = made.Single(oid => contracts.LoadObjectXml(oid) != string.Empty);
                // The kept contract holds one merged row with 2 + 3 = 5. It is then deleted.
                using (var doc = new xmlDocument(contracts.LoadObjectXml(kept)))
                    Assert.Equal(new[] { "5" }, doc.Root.SelectNodes("items").OfType<xmlElement>().Select(r => r.GetAttribute("qty")));
                contracts.DeleteObject(kept, false);
            }
            finally
            {
                // Emptied again so other tests see items with no key or quantity field.
                items.KeyField = string.Empty;
                items.QttField = string.Empty;
            }
        }
    
        /// <summary>The join's progress goes to the task monitor through the main window (a main window closed by
        /// another test leaves its monitor listening).</summary>
        private static void Join(Class cls, string[] oids, JoinMode mode)
        {
            // The finally block runs inside the using, so Common.MainForm is cleared before the
            // window is disposed.
            using (var main = new Controls.StructControlTests.MainWindow())
                try
                {
                    Common.MainForm = main;
                    main.Show();
                    // An ObjectList over the given oids is the join's input, and the mode picks
                    // which object is kept.
                    cls.JoinObjects(new ObjectList(cls, oids), mode);
                }
                finally
                {
                    Common.MainForm = null;
                }
        }

        [Fact]
        public void ObjectListSplitsIntoPacksAndLoadsEachPacksObjects()
        {
            var list = new ObjectList(core.Clients);
            list.Add(core.Clients, "p1", "000000000000112");
            list.Add(core.Clients, "p2", "000000000000111");
            // p1 is added twice with p2 in between. Keys lists packs in the order they first
            // appear, and each pack keeps its oids in insertion order.
            list.Add(core.Clients, "p1", "000000000000113");

            Assert.Equal(new[] { "p1", "p2" }, list.Keys);
            ObjectList p1 = list.getList("p1");
            Assert.Equal("p1", p1.Pack);
            Assert.Equal(new[] { "000000000000112", "000000000000113" }, p1.ToArray());
            // LoadObjectsXml of one pack returns one OBJECT element per oid in that pack.
            using (var objects = new xmlDocument(p1.LoadObjectsXml()))
                Assert.Equal(2, objects.Root.SelectNodes("OBJECT").Count);
        }
    }
}
