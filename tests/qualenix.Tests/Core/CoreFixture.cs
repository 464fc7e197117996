using System;
using System.Linq;
using Xunit;

namespace qualenix.Tests.Core
{
    /// <summary>
    /// One session as admin with the client library stand-in (its seed data: host localhost (id 000000000000001), the
    /// demo organisation with the classes Контрагенты and Договоры).
    /// </summary>
    public sealed class CoreFixture : IDisposable
    {
        public Connection Connection { get; private set; }

        public CoreFixture()
        {
            Connection = new Connection(false, false) { Token = "admin" };
            Assert.True(Connection.Login());
        }

        public Host Host
        {
            get { return Connection.LocalHost; }
        }

        public Domain Demo
        {
            get { return ((Domain)Host.Parts["WORK"]).Domains.OfType<Domain>().First(d => d.Id == "000000000000100"); }
        }

        public Class Clients
        {
            get { return Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Контрагенты"); }
        }

        public void Dispose()
        {
            Connection.Logout();
            Connection.Dispose();
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
