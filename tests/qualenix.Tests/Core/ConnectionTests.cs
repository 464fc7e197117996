/*
 * Checks the connection signed in by the fixture. It covers how server elements map to Host, Part,
 * Domain and Class items and their FullIds, saving, class abstractness, and a refused login. A
 * FullId joins kind-prefixed ids with slashes (H: before the host id, D: before the domain, C:
 * before the class), while the host's own FullId is its bare id.
 */
using System.Linq;
using Xunit;

namespace qualenix.Tests.Core
{
    [Collection("Core")]
    public class ConnectionTests
    {
        private readonly CoreFixture core;

        public ConnectionTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void LoginGivesTheHostTreeWithOneItemPerServerElement()
        {
            Host host = core.Host;
            Assert.Equal("000000000000001", host.FullId);
            Assert.Equal(ItemType.WorkPart, ((Part)host.Parts["WORK"]).ItemType);
            Assert.Equal(ItemType.SysPart, ((Part)host.Parts["SYSTEM"]).ItemType);
            Assert.Equal(ItemType.RootPart, ((Part)host.Parts["ROOT"]).ItemType);

            Domain demo = core.Demo;
            Assert.IsType<DomainOrganization>(demo);
            Assert.Equal("H:000000000000001/D:000000000000100", demo.FullId);
            Class clients = core.Clients;
            Assert.Equal("H:000000000000001/D:000000000000100/C:000000000000101", clients.FullId);
            // FindItem resolves a FullId back to the very same item object already in the tree.
            Assert.Same(clients, core.Connection.FindItem(clients.FullId));
            Assert.Same(demo, clients.Domain);
        }

        [Fact]
        public void SavingAHostSavesTheConnectionsHostsAndEnds()
        {
            Assert.True(core.Host.Save());
            Assert.True(core.Connection.Save());
        }

        [Fact]
        public void ClassWithFieldsIsConcreteAndTheDomainRootClassAbstract()
        {
            Assert.False(core.Clients.IsAbstract);
            Assert.True(core.Demo.Class.IsAbstract);
        }

        [Fact]
        public void UnknownTokenIsRefusedAndTheServerErrorReported()
        {
            QualenixMessage got = null;
            MessageEvent handler = m => got = m;
            Messages.OnMessage += handler;
            // A second Connection with an unknown token. Its Login returns false and reports the
            // server error through Messages.OnMessage instead of throwing.
            var conn = new Connection(false, false) { Token = "nobody" };
            try
            {
                Assert.False(conn.Login());
            }
            finally
            {
                // The handler is removed before signing in again, so got keeps only the refused
                // login's message.
                Messages.OnMessage -= handler;
                conn.Dispose();
                // The client library holds one session per process: sign the shared one in again.
                Assert.True(core.Connection.ServerItem.Login("admin"));
            }
            // The message is checked only after the shared session is restored, so a failing
            // assertion does not leave later tests signed out.
            Assert.NotNull(got);
            Assert.Equal(MessageType.Error, got.Type);
            Assert.False(string.IsNullOrEmpty(got.Text));
        }
    }
}
