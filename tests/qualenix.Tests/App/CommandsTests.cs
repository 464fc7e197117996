using System.Linq;
using Xunit;

namespace qualenix.Tests.App
{
    [Collection("Core")]
    public class CommandsTests
    {
        [Fact]
        public void TheClientsCommandSetIsMainInitWithTheLibrarysCommands()
        {
            // The command set is looked up by assembly name among the loaded ones; the program is
            // the cyroVel assembly, here the test loads it.
            Assert.Equal("cyroVel", typeof(main.Init).Assembly.GetName().Name);
            var conn = new Connection(false, false);
            try
            {
                Assert.IsType<main.Init>(conn.MainInit);
                var names = conn.Methods.OfType<Method>().Select(m => m.Name).ToList();
                Assert.Contains("WorkTableControl", names); // main.Init
                Assert.Contains("Open", names);             // main.Init, the default command
                Assert.Contains("ShowOwners", names);       // inherited from qualenix.MainInit (004)
                Assert.DoesNotContain("state_Open", names);
            }
            finally
            {
                conn.Dispose();
            }
        }
    }
}
