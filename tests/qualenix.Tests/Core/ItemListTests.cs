/*
 * Checks ItemList lookup in UniqueType.Name mode, and GetRelativeId between classes of the same
 * domain.
 */
using System.Linq;
using Xunit;

namespace qualenix.Tests.Core
{
    [Collection("Core")]
    public class ItemListTests
    {
        private readonly CoreFixture core;

        public ItemListTests(CoreFixture core)
        {
            this.core = core;
        }

        [Fact]
        public void ListFindsAnItemByNameFullIdIdAndMarkedName()
        {
            Class clients = core.Clients;
            var list = new ItemList(UniqueType.Name);
            // The list is filled from the Classes collection of the domain's root class.
            list.Add(core.Demo.Class.Classes);

            Assert.Same(clients, list["Контрагенты"]);
            Assert.Same(clients, list["H:000000000000001/D:000000000000100/C:000000000000101"]);
            Assert.Same(clients, list["000000000000101"]);
            // A leading @ before the name finds the same class.
            Assert.Same(clients, list["@Контрагенты"]);
            // A FullId whose last segment is O: instead of C: finds nothing, so the kind prefix
            // takes part in the match, not only the number.
            Assert.Null(list["H:000000000000001/D:000000000000100/O:000000000000101"]);
            Assert.Null(list["Поставщики"]);
        }

        [Fact]
        public void RelativeIdDropsTheSharedPath()
        {
            Class clients = core.Clients;
            Class contracts = core.Demo.Class.Classes.OfType<Class>().First(c => c.Name == "Договоры");
            // With clients, the H: and D: segments that both share are dropped, leaving
            // C:000000000000101.
            Assert.Equal("C:000000000000101", contracts.GetRelativeId(clients));
            // With null, nothing is dropped and the whole FullId of Договоры comes back.
            Assert.Equal(contracts.FullId, contracts.GetRelativeId(null));
        }
    }
}
