using cyroVel;
using cyroVel.Tasks.Runnables;
using qualenix.Tests.Core;
using Xunit;

namespace qualenix.Tests.App2
{
    /// <summary>The search box's search over the hosts: a class found by its name in the host's configuration, the hit
    /// leading to that class.</summary>
    [Collection("Core")]
    public class SearchTests
    {
        private readonly CoreFixture core;

        public SearchTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void SearchOnHostFindsTheClassByNameAndTheHitOpensIt()
        {
            Common.Connection = core.Connection;
            var found = new SourceList<Source>();
            var hosts = new ItemList();
            hosts.Add(core.Host);
            var search = new SearchOnHostRunnable(found, hosts, "контрагенты");
            search.resume();
            while (search.next())
            {
            }

            Source hit = Assert.Single(found);
            Assert.IsAssignableFrom<Class>(hit.Item);
            Assert.Equal(core.Clients.Id, hit.Item.Id);
        }

        /// <summary>The search box's direct lookup (MainForm.Find) hands over what it found, and a miss as well: the box
        /// waits for that answer to come back.</summary>
        [Fact]
        public void LookupByIdAnswersItsCallerWithTheItemOrWithNothing()
        {
            Common.Connection = core.Connection;
            var answers = new System.Collections.Generic.List<Item>();
            Common.Find(core.Clients.FullId, answers.Add, false);
            Common.Find("000000000000999", answers.Add, false);
            Assert.Equal(2, answers.Count);
            Assert.Same(core.Clients, answers[0]);
            Assert.Null(answers[1]);
        }
    }
}
