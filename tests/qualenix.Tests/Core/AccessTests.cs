/*
 * Checks the per-role access levels a class keeps on the server, and that an object list reports
 * the level of its class. The role test sets RW and puts None back in finally, leaving the shared
 * fixture as it found it.
 */
using System.Linq;
using Xunit;

namespace qualenix.Tests.Core
{
    [Collection("Core")]
    public class AccessTests
    {
        private readonly CoreFixture core;

        public AccessTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void RoleAccessToAClassIsKeptByTheServer()
        {
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            Role role = core.Host.Roles.OfType<Role>().First();
            contracts.SetAccess(role, AccessLevel.RW);
            try
            {
                Assert.Equal(AccessLevel.RW, contracts.GetAccess(role));
                // Access set on Договоры does not carry over to another class, here Clients.
                Assert.NotEqual(AccessLevel.RW, core.Clients.GetAccess(role));
                // A null role reads as None.
                Assert.Equal(AccessLevel.None, contracts.GetAccess(null));
            }
            finally
            {
                contracts.SetAccess(role, AccessLevel.None);
            }
        }

        [Fact]
        public void ObjectListTakesTheAccessOfItsClass()
        {
            Class clients = core.Clients;
            // The fixture's signed-in session sees Clients at Admin level.
            Assert.Equal(AccessLevel.Admin, clients.AccessLevel);
            Assert.Equal(clients.AccessLevel, clients.ObjectList.AccessLevel);
        }
    }
}
