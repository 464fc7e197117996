/*
 * Exercises the server client through the connection shared by the core tests. It covers login,
 * hosts, host parts and domains, class metadata, object create, save, reload and delete, history,
 * move and copy, text search, folder files and error reporting. Class ids become items through
 * FindItem with the C: prefix. Tests that create objects or files remove them before returning,
 * and compare counts with values read at their start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using talriZa;
using Xunit;

namespace qualenix.Tests.Server
{
    /// <summary>
    /// Through 002 over the server stand-in (stubs/native/qualenixClient), in the session of the
    /// core tests (one per process: they share the store, so each test leaves the seed objects as
    /// it found them).
    /// </summary>
    [Collection("Core")]
    public class ServerTests
    {
        /// <summary>
        /// Ids of the three seed classes the tests use, looked up as C: items on the current host.
        /// </summary>
        const string Clients = "000000000000101", Contracts = "000000000000102", Archive = "000000000000103";
        readonly Fixture f;

        /// <summary>
        /// Holds the shared connection and resolves the current host and classes from it on each
        /// call, so nothing is cached between tests.
        /// </summary>
        class Fixture
        {
            public Connection Connection;
            public Host Host { get { return Connection.CurrentHost; } }
            public Class Class(string id) { return Host.FindItem("C:" + id) as Class; }
        }

        public ServerTests(qualenix.Tests.Core.CoreFixture core)
        {
            f = new Fixture { Connection = core.Connection };
            // As the main form does: server events are posted to the main context.
            if (Utils.MainSynchronizationContext == null)
                Utils.MainSynchronizationContext = new System.Threading.SynchronizationContext();
        }

        /// <summary>
        /// Item names in list order, for comparing a list with an expected array.
        /// </summary>
        static string[] Names(ItemList list) { return list.Cast<Item>().Select(i => i.Name).ToArray(); }

        [Fact]
        public void LoginSignsInTheDataFileUser()
        {
            Assert.True(f.Connection.ServerItem.Validate);
            Assert.Equal("admin", f.Connection.UserObject.Name);
        }

        [Fact]
        public void TheLocalHostIsListedAndCurrent()
        {
            Assert.Single(f.Connection.Hosts);
            Host host = f.Connection.CurrentHost;
            Assert.True(host.IsLocal);
            Assert.Same(host, f.Connection.LocalHost);
            Assert.Same(host, f.Connection.Hosts["000000000000001"]);
        }

        [Fact]
        public void HostPartsHoldTheDomains()
        {
            ItemList parts = f.Host.Parts;
            Assert.Equal(new[] { "ROOT", "WORK", "DEVELOPE", "ARCHIVE", "SYSTEM", "USERS", "NET", "PUBLIC" },
                parts.Cast<Item>().Select(p => p.Id).ToArray());
            Part work = parts["WORK"] as Part;
            Assert.Equal(ItemType.WorkPart, work.ItemType);
            // Single: the work part holds exactly one domain, and it is a DomainOrganization.
            Domain demo = Assert.IsType<DomainOrganization>(work.Domains.Cast<Item>().Single());
            Assert.Equal("Демо", demo.Name);
            Assert.Same(demo, f.Host.FindItem("/H:localhost/D:000000000000100"));
        }

        [Fact]
        public void AClassHasItsClassesAndFields()
        {
            Domain demo = f.Host.FindItem("D:000000000000100") as Domain;
            Assert.Equal(new[] { "Контрагенты", "Договоры", "Архив договоров" }, Names(demo.Class.Classes));

            // The fields as the class XML defines them (ATTR elements; a table field has List).
            Class contracts = f.Class(Contracts);
            Assert.Equal(new[] { "name", "sum", "date", "client", "items" },
                contracts.Root.SelectNodes("METADATA/ATTR").Cast<xmlElement>().Select(a => a.GetAttribute("Name")).ToArray());
            Assert.Equal("C:" + Clients, contracts.Root.SelectElement("METADATA/ATTR[@Name='client']").GetAttribute("Type"));
            Assert.Equal("True", contracts.Root.SelectElement("METADATA/ATTR[@Name='items']").GetAttribute("List"));
        }

        [Fact]
        public void AnObjectIsCreatedSavedReloadedAndDeleted()
        {
            Class cls = f.Class(Clients);
            int count = cls.RemoteClass.GetObjectCountByMask("*");

            Object o = cls.CreateObject();
            // Creating an object does not store it; the count changes only after Save.
            Assert.Equal(count, cls.RemoteClass.GetObjectCountByMask("*"));
            o.Root.SetAttribute("name", "ООО Тест");
            Assert.True(o.Save());
            Assert.Equal(count + 1, cls.RemoteClass.GetObjectCountByMask("*"));
            Assert.Contains("ООО Тест", cls.LoadObjectXml(o.oid));
            cls.GetIndex(XQMode.Names).Requery(); // the client keeps an index until it asks again
            Assert.Contains(o.oid, cls.ObjectList.Cast<string>());

            Assert.True(o.Remove());
            Assert.Equal(count, cls.RemoteClass.GetObjectCountByMask("*"));
            // A deleted object's XML loads as an empty string, not null.
            Assert.Equal(string.Empty, cls.LoadObjectXml(o.oid));
        }

        [Fact]
        public void SavingAnObjectReachesItsClassAndKeepsTheEarlierVersion()
        {
            Class cls = f.Class(Archive);
            var events = new List<int>();
            // Each Save raises OnUpdate on the class once with type 6, so two saves give two
            // events.
            cls.RemoteClass.OnUpdate += (type, param) => events.Add(type);

            Object o = cls.CreateObject();
            o.Root.SetAttribute("name", "А-1");
            o.Save();
            o.Root.SetAttribute("name", "А-2");
            o.Save();

            Assert.Equal(new[] { 6, 6 }, events);
            // The backup info lists the object's earlier version, which the history data set reads
            // as exactly one row with a d field.
            string info = cls.GetBackupInfo("*", QUALENIXClass.BackupItems.Documents);
            Assert.Contains("o=\"" + o.oid + "\"", info);
            using (var x = new xmlDocument(info))
            using (var history = new HistoryDataSet(x.Root))
            {
                history.DataReload();
                Assert.Single(history);
                Assert.NotNull(history.Fields["d"]);
            }
            string entry;
            // The first U entry of the object's updates names the earlier version; its i attribute
            // fetches that version's XML, which still holds the first name.
            using (var updates = new xmlDocument(o.RemoteObject.Updates))
                entry = updates.Root.SelectElement("U").GetAttribute("i");
            Assert.Contains("А-1", cls.GetBackupItemXML("", QUALENIXClass.BackupItems.Documents, entry));
            o.Remove();
        }

        [Fact]
        public void AnObjectMovesAndCopiesToAnotherClass()
        {
            Class from = f.Class(Contracts), to = f.Class(Archive);
            Object o = from.CreateObject();
            o.Root.SetAttribute("name", "Д-9");
            o.Save();

            // The moved object keeps its oid under the target class and disappears from the
            // source; copying it back gives a new oid while the moved one stays.
            using (QUALENIXObject moved = o.RemoteObject.MoveTo(to.RemoteClass))
            {
                Assert.Equal(to.FullId + "/O:" + o.oid, moved.FullId);
                Assert.Equal(string.Empty, from.LoadObjectXml(o.oid));
                using (QUALENIXObject copy = moved.CopyTo(from.RemoteClass))
                {
                    Assert.NotEqual(o.oid, copy.Id);
                    Assert.Contains("Д-9", from.LoadObjectXml(copy.Id));
                    Assert.Contains("Д-9", to.LoadObjectXml(o.oid));
                    Assert.True(copy.Remove());
                }
                Assert.True(moved.Remove());
            }
        }

        [Fact]
        public void SearchFindsObjectsByTheirText()
        {
            Class cls = f.Class(Clients);
            // With the third argument true, the two-word search finds nothing; with false, the
            // same words find two objects.
            Assert.Equal(new[] { "000000000000111" }, cls.Search("ромашка", "*", true));
            Assert.Empty(cls.Search("ромашка петербург", "*", true));
            Assert.Equal(2, cls.Search("ромашка петербург", "*", false).Length);
            // The second argument narrows the search, and with it the word finds one object.
            Assert.Equal(new[] { "000000000000113" }, cls.Search("лютиков", "2025", true));
        }

        [Fact]
        public void AFolderListsLoadsAndSavesItsFiles()
        {
            Dir root = f.Host.Dir;
            Assert.Equal(new[] { "bin", "logs", "web" }, Names(root.Files));
            Dir web = root.Files["web"] as Dir;
            Assert.Equal(new[] { "index.html", "site.xml", "img" }, Names(web.Files));
            Assert.Contains("Local server", global::System.IO.File.ReadAllText(web.LoadFile("index.html")));

            string local = Path.Combine(Path.GetTempPath(), "qualenix-server-test.txt");
            global::System.IO.File.WriteAllText(local, "сохранено");
            Dir logs = root.Files["logs"] as Dir;
            Assert.True(logs.SaveFile(local, "saved.txt"));
            // Reset makes the folder list its files again, so the saved file shows up.
            logs.Reset();
            Assert.Contains("saved.txt", Names(logs.Files));
            Assert.Equal("сохранено", global::System.IO.File.ReadAllText(logs.LoadFile("saved.txt")));
            Assert.True(logs.RemoteFolder.DeleteFiles("saved.txt"));
        }

        [Fact]
        public void AnUnknownIdAQueryItCannotEvaluateAndARemovedObjectAreErrors()
        {
            Assert.Null(f.Host.FindItem("C:999999999999999"));
            // A failed lookup returns null and leaves the reason, which names the id, in the
            // host's error.
            Assert.Contains("999999999999999", f.Host.RemoteItem.error);

            Class cls = f.Class(Clients);
            Assert.Equal(new[] { "000000000000111" }, cls.RemoteClass.FindOIDs("@city='Москва'").ToArray());
            // This sequence-with-index form is rejected here, giving no oids and a set error.
            Assert.Empty(cls.RemoteClass.FindOIDs("(@city, @inn)[1] = 'Москва'"));
            Assert.NotEmpty(cls.RemoteClass.error);

            Object o = cls.CreateObject();
            o.Save();
            QUALENIXObject remote = o.RemoteObject;
            Assert.True(remote.Remove());
            // Once removed, the remote object no longer validates and refuses to save, and its
            // error says it was deleted.
            Assert.False(remote.Validate);
            Assert.False(remote.Save("<OBJECT/>"));
            Assert.Equal("Объект удалён", remote.error);
        }
    }
}
